/*
 * A fixed-size pool of identical projectiles kept in parallel arrays indexed by slot, each slot
 * paired with the bounding sphere at the same index. Fire claims slots round-robin and enables
 * their spheres, and Update moves active slots with their spheres. A collision reported by a
 * sphere is confirmed with a triangle ray test, raises OnHit and smashes the slot. The cannon
 * variant adds per-slot smoke, explosion particles and a fading light. LoadContent must run before
 * Update, Fire or Smash, because it creates the spheres and the cannon's emitter arrays.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using XnInSightFramework;

namespace TankDogs
{
    abstract class Projectiles : Entity
    {
        //static
        private static float CollisionRadiusFactor = 3.0f;

        public event EventHandler<HitEventArgs> OnHit;

        protected int _number;
        protected bool[] _actives;
        protected Vector3[] _positions;
        protected Vector3[] _directions;
        protected float _speed = 1.0f;
        protected float _radius = 1.0f;
        /// <summary>
        /// The slot Fire uses next; it wraps modulo _number.
        /// </summary>
        protected int _nextIndexToFire;
        /// <summary>
        /// Sphere i belongs to projectile i; Update and OnCollision depend on this index match.
        /// </summary>
        protected BoundingVolumeList _collisionBoxes;
        protected Material _material;

        protected Player _Owner;

        /// <summary>
        /// The most recent confirmed hit, kept only for debug drawing.
        /// </summary>
        private RayCastResult hit;

        /// <summary>
        /// Allocates every slot inactive at the origin; the spheres are not created until
        /// LoadContent.
        /// </summary>
        public Projectiles(int number, Player Owner)
        {
            this._number = number;
            _actives = new bool[number];
            _positions = new Vector3[number];
            _directions = new Vector3[number];
            _collisionBoxes = new BoundingVolumeList();

            this._Owner = Owner;
        }

        public override void Update(float dt)
        {
            for (int i = 0; i < this._number; i++)
            {
                if (this._actives[i])
                {
                    // Each Update moves a shot by direction * speed with no dt, so speed is per
                    // call and the direction's length scales it too; e.g. a cannon shell with a
                    // unit direction moves 12 units per frame.
                    this._positions[i] += (this._directions[i] * this._speed);
                    ((XnIBoundingSphere)(_collisionBoxes.VolumeList[i])).Center = this._positions[i];
                }
            }

            _collisionBoxes.UpdateBoundingVolume();
        }

        public override void LoadContent(ContentManager ContentManagerToLoadIn)
        {
            for (int i = 0; i < this._number; i++)
            {
                XnIBoundingSphere sphere = new XnIBoundingSphere(_positions[i], this._radius);
                _collisionBoxes.Add(sphere);
                // Spheres start disabled, so idle slots take part in no collisions until fired.
                sphere.CollisionEnable = false;
                sphere.OnCollision += new EventHandler<CollisionEventArgs>(OnCollision);
            }

            Shader = new PhongShader();
            base.LoadContent(ContentManagerToLoadIn);
        }

        public override void Draw(AbstractCamera cam)
        {
            // One shader and material are set for the whole pool; each active slot then gets its
            // own translation.
            ForwardRenderer.GetInstance().Shader = Shader;

            if (ForwardRenderer.GetInstance().ShaderNeedsMaterial)
            {
                Shader.SetMaterialToUse(_material);
            }

            for (int i = 0; i < this._number; i++)
            {
                if (this._actives[i])
                {

                    Matrix transform = Matrix.CreateTranslation(_positions[i]);

                    ForwardRenderer.GetInstance().Beginn();

                    foreach (ModelMesh m in Model.Meshes)
                    {
                        // The bone transform places the mesh within the model, and the slot
                        // translation then moves it to the projectile.
                        Shader.World = Bones[m.ParentBone.Index] * transform;

                        foreach (ModelMeshPart mp in m.MeshParts)
                        {
                            ForwardRenderer.GetInstance().DrawModelMeshPartColorPass(m, mp, Position, _radius);
                        }
                    }

                    ForwardRenderer.GetInstance().End();
                }
            }

            // In debug mode the spheres and the triangle of the last hit are drawn as well.
            if (XnInSightGame.GetInstance().DebugFlag)
            {
                _collisionBoxes.Draw(cam);

                if (hit != null)
                    DebugDraw.DrawTriangle(cam, hit.PickedTriangle[0], hit.PickedTriangle[1], hit.PickedTriangle[2], Color.Gold.ToVector4());
            }
        }

        /// <summary>
        /// Either volume in the event may be ours, so the owning one is found first; a collision
        /// that involves none of this pool's spheres is ignored.
        /// </summary>
        protected void OnCollision(object sender, CollisionEventArgs args)
        {
            AbstractBoundingVolume own, other;
            if (_collisionBoxes.VolumeList.Contains(args.VolumeOne))
            {
                own = args.VolumeOne;
                other = args.VolumeTwo;
            }
            else if (_collisionBoxes.VolumeList.Contains(args.VolumeTwo))
            {
                own = args.VolumeTwo;
                other = args.VolumeOne;
            }
            else
                return;

            int i = _collisionBoxes.VolumeList.IndexOf(own);
            // Hits are processed only when OnHit has listeners; without them the projectile is not
            // smashed and keeps flying.
            if (this.OnHit != null)
            {
                // Casts a ray from the projectile along its direction against the other volume's
                // triangles on both faces. It counts as a hit only within radius * 3, which is 15
                // units for the cannon's radius of 5.
                RayCastResult r = new RayCastResult();
                r.TestRay = new Ray(_positions[i], _directions[i]);
                r.TriangleFrontFaceOnly = false;
                r.Correctness = TestCorrectness.Triangle;

                r = other.Intersects(r);
                if (r != null && r.Distance <= _radius * CollisionRadiusFactor)
                {
                    // Reports the struck volume and the owning player, then smashes the slot,
                    // which subclasses use to start effects.
                    this.OnHit(this, new HitEventArgs(other, _Owner));
                    hit = r;
                    this.Smash(i);
                }
            }
        }

        /// <summary>
        /// Uses slots in round-robin order without checking whether a slot is active, so with every
        /// slot in flight the oldest is replaced. Returns the slot index so subclasses can attach
        /// effects to it.
        /// </summary>
        public virtual int Fire(Vector3 position, Vector3 direction)
        {
            int fired = this._nextIndexToFire;
            this._actives[this._nextIndexToFire] = true;
            this._positions[this._nextIndexToFire] = position;
            this._directions[this._nextIndexToFire] = direction;
            // If the slot's sphere is still enabled, its recorded intersections are cleared before
            // the slot is reused.
            if (_collisionBoxes.VolumeList[_nextIndexToFire].CollisionEnable)
                PhysicManagement.GetInstance().DeleteAllBoundingVolumesIntersections(_collisionBoxes.VolumeList[_nextIndexToFire]);
            _collisionBoxes.VolumeList[_nextIndexToFire].CollisionEnable = true;
            // With 4 slots, index 3 wraps to 0.
            this._nextIndexToFire = (this._nextIndexToFire + 1) % this._number;
            return fired;
        }

        public virtual void Smash(int i)
        {
            this._actives[i] = false;
            _collisionBoxes.VolumeList[i].CollisionEnable = false;
        }

        /// <summary>
        /// Same state change as Smash but a separate entry point; CannonProjectiles overrides only
        /// Smash, so Abort removes a cannon shell without an explosion.
        /// </summary>
        public virtual void Abort(int i)
        {
            this._actives[i] = false;
            _collisionBoxes.VolumeList[i].CollisionEnable = false;
        }

        public int Count { get { return this._number; } }
        /// <summary>
        /// These return the live arrays, so callers read and can change the pool's state directly.
        /// </summary>
        public bool[] ProjectileActives { get { return this._actives; } }
        public Vector3[] ProjectilePositions { get { return this._positions; } }
        public Vector3[] ProjectileDirections { get { return this._directions; } }
        public float Speed { get { return this._speed; } }
        public BoundingVolumeList BoundlingVolume { get { return this._collisionBoxes; } }
    }

    /// <summary>
    /// Cannon shells move 12 units per Update with radius 5. Each slot has its own trail smoke,
    /// explosion and explosion-smoke emitters and a light.
    /// </summary>
    class CannonProjectiles : Projectiles
    {
        public CannonProjectiles(int number, Player Owner) : base(number, Owner)
        {
            this._speed = 12.0f;
            this._radius = 5.0f;
        }

        private CannonSmoke smoke;
        private Emitter[] smokeEmitters;

        private CannonExplosion explosion;
        private CannonExplosionSmoke explosionSmoke;
        private Emitter[] explosionEmitter;
        private Emitter[] explosionSmokeEmitter;

        /// <summary>
        /// Per-slot explosion timer in seconds: above 0 the explosion emits, and down to -0.5 the
        /// explosion smoke and fading light run. Smash sets it to 0.05.
        /// </summary>
        private float[] explosionTimeLeft;

        private Light[] explosionLight;
        /// <summary>
        /// Base colour the fading light is scaled from; the lights are created Orange, but the fade
        /// branch replaces their colour from this one.
        /// </summary>
        private Color explosionLightColor = Color.DarkOrange;

        public override void LoadContent(ContentManager ContentManagerToLoadIn)
        {
            Model = ContentManagerToLoadIn.Load<Model>("Models\\TankDogs\\Weapons\\Sphere10Segments");
            Position = new Vector3();
            _material = new Material(new Vector4(0.05f, 0.05f, 0.05f, 1.0f), new Vector4(0.5f, 0.5f, 0.5f, 1.0f), new Vector4(1.0f, 1.0f, 1.0f, 1.0f), 20.0f);

            smoke = new CannonSmoke();
            explosionSmoke = new CannonExplosionSmoke();
            explosion = new CannonExplosion();
            // All per-slot arrays are sized from Count, so this must run before Update, Fire or
            // Smash index into them.
            explosionTimeLeft = new float[Count];
            explosionEmitter = new Emitter[Count];
            explosionSmokeEmitter = new Emitter[Count];
            explosionLight = new Light[Count];

            smokeEmitters = new Emitter[Count];
            for (int i = 0; i < Count; i++)
            {
                smokeEmitters[i] = new Emitter(smoke, 100, ProjectilePositions[i]);

                explosionEmitter[i] = new Emitter(explosion, 300, new Vector3());
                explosionSmokeEmitter[i] = new Emitter(explosionSmoke, 100, new Vector3());

                explosionLight[i] = new Light(ProjectilePositions[i], Color.Orange, 125.0f, 2.0f);
                // Lights start off and are switched on only by Smash.
                explosionLight[i].Active = false;
            }
            smoke.LoadContent();
            explosion.LoadContent();
            explosionSmoke.LoadContent();


            base.LoadContent(ContentManagerToLoadIn);
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            for(int i = 0; i < this.Count; i++)
            {
                if(this.ProjectileActives[i])
                {
                    // Active shells keep their trail emitter on and move it along with the shell.
                    smokeEmitters[i].Active = true;
                    smokeEmitters[i].Update(dt, ProjectilePositions[i], ProjectileDirections[i]);
                }

                if(explosionTimeLeft[i] > 0.0)
                {
                    // The explosion emitter keeps the position set in Smash, so it stays at the
                    // impact point.
                    explosionEmitter[i].Update(dt, explosionEmitter[i].Position, Vector3.Up);
                }
                else explosionEmitter[i].Active = false;

                // After Smash this gives 0.05 s of explosion particles, then smoke and light until
                // the timer passes -0.5, about 0.55 s in all. Fresh slots start at 0 and also pass
                // through here until they reach -0.5, with their light still off.
                if (explosionTimeLeft[i] > -0.5)
                {
                    explosionSmokeEmitter[i].Update(dt, explosionSmokeEmitter[i].Position, new Vector3(0.0f, 1.0f, 0.0f));

                    explosionTimeLeft[i] -= dt;
                    explosionLight[i].LightPosition = ProjectilePositions[i];
                    // Brightness stays 1 until the timer reaches 0; after that, 1 + 2t fades it
                    // linearly to 0 at -0.5, so t = -0.25 gives half brightness. Alpha stays 1.
                    float multiplicator = (explosionTimeLeft[i] < 0.0f) ? 1.0f + 2.0f * explosionTimeLeft[i] : 1.0f;
                    explosionLight[i].LightColor = new Color(explosionLightColor.ToVector4() * new Vector4(multiplicator,
                        multiplicator, multiplicator, 1.0f));
                }
                else
                {
                    explosionSmokeEmitter[i].Active = false;
                    explosionLight[i].Active = false;
                }

            }
        }

        public override int Fire(Vector3 position, Vector3 direction)
        {
            int fired = base.Fire(position, direction);
            // The trail starts with the shot.
            smokeEmitters[fired].Active = true;

            return fired;
        }

        public override void Smash(int i)
        {
            base.Smash(i);
            smokeEmitters[i].Active = false;

            // Inactive projectiles no longer move, so the current position is the impact point.
            explosionEmitter[i].Position = ProjectilePositions[i];
            explosionSmokeEmitter[i].Position = ProjectilePositions[i];

            // Restarts the explosion timeline that Update advances.
            explosionTimeLeft[i] = 0.05f;
            explosionEmitter[i].Active = true;
            explosionSmokeEmitter[i].Active = true;
            explosionLight[i].Active = true;
        }
    }
}
