/*
 * Holds one level's entities, named ground geometry, obstacle candidates and spawn points, and
 * works out where a moving player may stand. Assets load through a content manager owned by the
 * level, and ground bounding volumes are gathered into one list that CalculatePlayerPositioning
 * casts a downward ray against. Ground elements added by model path only join that list in
 * LoadContent, and UnloadContent empties it again. Each frame Update advances entities and then
 * their bounding volumes, Draw renders them, and in debug mode the last ground hit is drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace XnInSightFramework
{
    /// <summary>
    /// This class represents a level. It manages entities, ground and collision geometry
    /// and spawn points.
    /// </summary>
    public class Level
    {
        #region Protected Members
        /// <summary>
        /// A list of entities that will be managed by this level
        /// </summary>
        private EntityCollection _entities;


        /// <summary>
        /// Refreshed in Update; the level only iterates these, and callers fill the list through
        /// EntitiesBoundingVolumes.
        /// </summary>
        private List<AbstractBoundingVolumeCollection> _entitiesBoundingVolumes;
        protected List<SpawnPoint> _SpawnPoints;
        #endregion
        #region Protected Members
        private ContentManager _LevelContentManager;
        private BoundingVolumeList _GroundCollisionGeometries;
        /// <summary>
        /// Latest successful ground ray result, kept for debug drawing; null after a miss.
        /// </summary>
        private RayCastResult _lastGroundHit;
        /// <summary>
        /// Ground entities keyed by name; Dictionary.Add throws on a duplicate name.
        /// </summary>
        private Dictionary<string, Entity> _ground;
        /// <summary>
        /// How far above the desired position the ground ray starts, so ledges up to this height
        /// can be stepped onto.
        /// </summary>
        private float _maxStepHeight = 5.0f;
        private List<LevelComponent> _CollisionTestCandidates;
        #endregion
        #region Constructor
        /// <summary>
        /// Constructor. Initializes all members
        /// </summary>
        public Level()
        {
            _entities = new EntityCollection();
            _entitiesBoundingVolumes = new List<AbstractBoundingVolumeCollection>();
            _SpawnPoints = new List<SpawnPoint>();
            _ground = new Dictionary<string, Entity>();
            _CollisionTestCandidates = new List<LevelComponent>();
            _GroundCollisionGeometries = new BoundingVolumeList();
            // A separate content manager sharing the game's services and root directory lets the
            // level unload its own assets without unloading the game's.
            _LevelContentManager = new ContentManager(XnInSightGame.GetInstance().Content.ServiceProvider);
            _LevelContentManager.RootDirectory = XnInSightGame.GetInstance().Content.RootDirectory;
            Initialize();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Called when the level is created
        /// </summary>
        public virtual void Initialize()
        {

        }

        /// <summary>
        /// Used to initialize members that are to be loaded from content
        /// </summary>
        public virtual void LoadContent()
        {
            _entities.LoadContent(_LevelContentManager);
            foreach (Entity entity in _ground.Values)
            {
                entity.LoadContent(_LevelContentManager);
                // Ground elements made from a model path get their bounding volume here, after
                // their model is loaded, which is what puts them into ground ray tests.
                _GroundCollisionGeometries.Add(entity.BoundingVolume);
            }
        }

        /// <summary>
        /// Unloads all loaded content
        /// </summary>
        public virtual void UnloadContent()
        {
            // The list is replaced rather than cleared; _ground keeps its entries, so a later
            // LoadContent rebuilds it.
            _GroundCollisionGeometries = new BoundingVolumeList();
            _LevelContentManager.Unload();
        }

        /// <summary>
        /// Update method that is called every frame. Updates all entities and
        /// their bounding volumes.
        /// </summary>
        /// <param name="dt">The time since the last game cycle.</param>
        public virtual void Update(float dt)
        {
            _entities.update(dt);

            // Volumes are refreshed after the entities update, so they match this frame's
            // positions.
            foreach (AbstractBoundingVolumeCollection bounding in _entitiesBoundingVolumes)
            {
                bounding.UpdateBoundingVolume();
            }
        }
        #region Collision Level Representation
        /// <summary>
        /// Shared by every ground element made from a path: no ambient or specular, and a diffuse
        /// color with alpha 0.5.
        /// </summary>
        private static Material _debugDrawMaterial = new Material(
              Vector4.Zero, new Vector4(1.0f, 0.843f, 0.0f, 0.5f), Vector4.Zero, 0.0f, null, null);
        /// <summary>
        /// Adds and loads a static 3D_XNA ground model to the level
        /// </summary>
        /// <param name="pathToGroundCollisionModel">Relative path to a 3D_XNA model that represents the ground</param>
        public void AddGroundElement(string name, string pathToGroundCollisionModel)
        {
            LevelComponent SimpleGroundElement = new LevelComponent(pathToGroundCollisionModel, TestCorrectness.Triangle);
            SimpleGroundElement.Material = _debugDrawMaterial;
            _ground.Add(name, SimpleGroundElement);
        }

        public void AddGroundElement(string name, Entity ObjectToRegister)
        {
            // Unlike the path overload, this entity's bounding volume joins the ground tests at
            // once.
            _ground.Add(name, ObjectToRegister);
            _GroundCollisionGeometries.Add(ObjectToRegister.BoundingVolume);

        }

        public void AddLevelElementToCollisionTests(LevelComponent ObjectToRegister)
        {
            _CollisionTestCandidates.Add(ObjectToRegister);
        }

        /// <summary>
        /// Returns false and hands back the current position and up vector when no ground lies
        /// under the desired spot; otherwise returns true, even when the move was blocked and the
        /// current values were handed back.
        /// </summary>
        public bool CalculatePlayerPositioning(
            Vector3 currentPosition,
            Vector3 currentUpVector,
            Vector3 desiredPosition,
            out Vector3 resultingPosition,
            out Vector3 resultingUpVector,
            float CollisionTestRadius,
            BoundingBox preTestBox,
            float CollisionHeightOffset)
        {
            // Example: with desired Y 10 and step height 5 the ray starts at Y 15 and points
            // straight down, so ground up to 5 units above the target is accepted.
            Vector3 RayStartPosition = new Vector3(desiredPosition.X, desiredPosition.Y + _maxStepHeight, desiredPosition.Z);
            
            Ray GroundRay = new Ray(RayStartPosition,new Vector3(0.0f,-1.0f,0.0f));

            RayCastResult GroundTestResult = new RayCastResult();
            GroundTestResult.TestRay = GroundRay;
            GroundTestResult.Correctness = TestCorrectness.Triangle;
            GroundTestResult.NeedNormal = true;

            GroundTestResult = _GroundCollisionGeometries.Intersects(GroundTestResult);

            if (GroundTestResult == null)
            {
                resultingPosition = currentPosition;
                resultingUpVector = currentUpVector;
                _lastGroundHit = null;
                return false;
            }

            resultingPosition = GroundTestResult.pickedPosition;
            resultingUpVector = GroundTestResult.InterpolatedNormal;
            // The normal is made unit length and flipped if it points downward, so the slope test
            // below always sees an upward normal.
            resultingUpVector.Normalize();
            if (Vector3.Dot(resultingUpVector, Vector3.Up) < 0)
                resultingUpVector = resultingUpVector * -1;


            // Climbing is refused where the normal's up component is below 0.7; a normal (0.8,
            // 0.6, 0) gives 0.6, so an uphill step there keeps the current position, while walking
            // down it is allowed.
            if (resultingPosition.Y - currentPosition.Y > 0.0f && Vector3.Dot(resultingUpVector, Vector3.Up) < 0.7)
            {
                resultingPosition = currentPosition;
                resultingUpVector = currentUpVector;
            }

            // Stored even when the slope test rejected the move.
            _lastGroundHit = GroundTestResult;


            RayCastResult CollisionTestResult = new RayCastResult();

            RayCastResult final = null;
            {

                // The obstacle ray starts at the current position lifted by CollisionHeightOffset
                // and points toward the chosen ground position; only front faces count.
                CollisionTestResult.TestRay = new Ray(currentPosition+new Vector3(0.0f,CollisionHeightOffset,0.0f), Vector3.Normalize(resultingPosition - currentPosition));

                CollisionTestResult.TriangleFrontFaceOnly = true;
                bool preTestHit;
                foreach (LevelComponent GeometryToTest in _CollisionTestCandidates)
                {
                    // Cheap broad test first: only candidates whose volume meets preTestBox at
                    // MeshBox accuracy are examined further.
                    preTestHit = GeometryToTest.BoundingVolume.Intersects(preTestBox, TestCorrectness.MeshBox);

                    if (preTestHit == true)
                    {
                        if (GeometryToTest.CollisionTestMethod == TestCorrectness.Triangle)
                        {
                            // A triangle-tested candidate blocks only with a hit on its volume,
                            // then on a triangle, no farther than CollisionTestRadius.
                            final = GeometryToTest.BoundingVolume.Intersects(CollisionTestResult);
                            if (final!= null)
                            {
                                final = GeometryToTest.BoundingVolume.IntersectPerTriangle(CollisionTestResult);

                                if (final != null && final.Distance <= CollisionTestRadius)
                                {
                                    resultingPosition = currentPosition;
                                    resultingUpVector = currentUpVector;
                                }
                            }
                        }
                        else
                        {
                            // Any other test method blocks the move as soon as the box pre-test
                            // hits.
                            resultingPosition = currentPosition;
                            resultingUpVector = currentUpVector;
                        }
                    }
                }
            }
            return true;
        }

        #endregion
        #region Debug Draw
        public void DrawDebugStuff(AbstractCamera cam)
        {
            // Checked here too, so direct calls also do nothing outside debug mode.
            if (XnInSightGame.GetInstance().DebugFlag == false)
                return;

            if (DebugDraw.DrawModels == true)
            {
                foreach (Entity geometry in _ground.Values)
                {
                    geometry.Draw(cam);
                }
            }
            if (_lastGroundHit != null)
            {
                // The hit triangle is outlined in red and its interpolated normal drawn in blue,
                // 200 units long.
                Ray groundNormal = new Ray(_lastGroundHit.pickedPosition, _lastGroundHit.InterpolatedNormal);
                DebugDraw.DrawTriangle(cam, _lastGroundHit.PickedTriangle[0], _lastGroundHit.PickedTriangle[1], _lastGroundHit.PickedTriangle[2], Color.Red.ToVector4());
                DebugDraw.DrawRay(cam, groundNormal, 200, Color.Blue.ToVector4());
            }
        }
        #endregion
        /// <summary>
        /// Called every frame for drawing the level
        /// </summary>
        /// <param name="cam">The camera used to draw the entities</param>
        public virtual void Draw(AbstractCamera cam)
        {
            if (Entities.Collection.Count != 0)
                cam.drawEntityList(Entities);

            if (XnInSightGame.GetInstance().DebugFlag == true)
            {
                DrawDebugStuff(cam);
            }
        }


        public void AddSpawnPoint(Vector3 Position, Vector3 Orientation)
        {
            SpawnPoint toAppend = new SpawnPoint();
            toAppend.Position = Position;
            // The second argument is a point to face: Position (0,0,0) and Orientation (0,0,10)
            // store the unit vector (0,0,1).
            toAppend.Orientation = Vector3.Normalize(Orientation - Position);
            _SpawnPoints.Add(toAppend);
        }
        #endregion

        #region Properties

        public List<SpawnPoint> SpawnPoints
        {
            get { return _SpawnPoints; }
        }

        public List<AbstractBoundingVolumeCollection> EntitiesBoundingVolumes
        {
            get
            {
                return _entitiesBoundingVolumes;
            }
        }

        protected EntityCollection Entities
        {
            get { return _entities; }
        }

        /// <summary>
        /// A new value applies from the next positioning call, moving where the ground ray starts.
        /// </summary>
        public float MaxStepHeight
        {
            get { return _maxStepHeight; }
            set { _maxStepHeight = value; }
        }

        #endregion

    }
}
