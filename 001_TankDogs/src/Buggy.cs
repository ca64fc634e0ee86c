/*
 * Drives a four-wheeled tank chassis. Move builds up steering and throttle input, and Update turns
 * that input into a yaw, a position resolved against the current level, a world matrix tilted to
 * the ground's up vector, and wheel, exhaust and stone-spray effects. Update both reads and writes
 * the owner's PlayerPosition, so the chassis and its player share one position. LoadContent must
 * run before Update, because Update uses the wheel bone transforms and meshes that LoadContent
 * captures. OnSpawn and OnKill switch the six particle emitters on and off.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XnInSightFramework;

namespace TankDogs
{
    class Buggy : Chassis
    {
        /// <summary>
        /// Yaw gained per unit of steering input per second; Move multiplies it by both input axes.
        /// </summary>
        private float _turningSpeed;

        /// <summary>
        /// Ground up vector from the last resolved position, starting straight up; Update uses it
        /// to flatten the forward direction and replaces it at the end of each frame.
        /// </summary>
        private Vector3 WorldUpSafe = Vector3.Up;

        /// <summary>
        /// Input built up by Move since the last Update: X holds a yaw change and Z holds a
        /// distance along the chassis's local Z axis. Update scales it by dt and clears it.
        /// </summary>
        private Vector3 _lastMovement;

        /// <summary>
        /// Front-wheel steering angle in radians, kept so the front stone spray can be turned to
        /// match.
        /// </summary>
        private float steerAngle;

        /// <summary>
        /// The roll matrices build up across frames, one small rotation per Update, so the wheels
        /// keep turning rather than snapping back.
        /// </summary>
        private Matrix wheelRollMatrixLeft = Matrix.Identity;
        private Matrix wheelRollMatrixRight = Matrix.Identity;
        private Matrix wheelSteerMatrix = Matrix.Identity;

        /// <summary>
        /// Bind-pose bone transforms read in LoadContent; Update puts roll and steering on top of
        /// them.
        /// </summary>
        private Matrix leftBackWheelTransform;
        private Matrix rightBackWheelTransform;
        private Matrix leftFrontWheelTransform;
        private Matrix rightFrontWheelTransform;

        /// <summary>
        /// Each particle effect is shared by several emitters, so a property set on it, such as
        /// exhaust.BaseScale, affects all of them.
        /// </summary>
        private Exhaust exhaust;
        private Emitter leftExhaust;
        private Emitter rightExhaust;

        private WheelStones wheelStones;
        private Emitter leftBackWheelStones;
        private Emitter rightBackWheelStones;
        private Emitter leftFrontWheelStones;
        private Emitter rightFrontWheelStones;

        public Buggy(Tank tank)
            : base(tank)
        {
            this._SpeedMultiplier = 1.25f;

            this._turningSpeed = 5.0f;

            this._dogPoint = new Vector3(0, 27.5f, 0);

            this.Initialise();
        }

        public override void Initialise()
        {
            base.Initialise();
            _lastMovement = new Vector3();
            _movingOrientation = 0;
            steerAngle = 0;

            wheelStones = new WheelStones();
            // All four wheel emitters share one WheelStones effect and start at the owner's
            // current position.
            leftBackWheelStones = new Emitter(wheelStones, 20, this.tank.Owner.PlayerPosition);
            rightBackWheelStones = new Emitter(wheelStones, 20, this.tank.Owner.PlayerPosition);
            leftFrontWheelStones = new Emitter(wheelStones, 20, this.tank.Owner.PlayerPosition);
            rightFrontWheelStones = new Emitter(wheelStones, 20, this.tank.Owner.PlayerPosition);

            exhaust = new Exhaust();
            leftExhaust = new Emitter(exhaust, 100, this.tank.Owner.PlayerPosition);
            rightExhaust = new Emitter(exhaust, 100, this.tank.Owner.PlayerPosition);
        }

        public override void LoadContent(Microsoft.Xna.Framework.Content.ContentManager ContentManagerToLoadIn)
        {
            base.Model = ContentManagerToLoadIn.Load<Model>("Models\\TankDogs\\Chassis\\Buggy");

            // The original bone transforms are captured here because Update later overwrites the
            // matching entries in Bones each frame.
            leftBackWheelTransform = Model.Bones["LeftBackWheel"].Transform;
            rightBackWheelTransform = Model.Bones["RightBackWheel"].Transform;
            leftFrontWheelTransform = Model.Bones["LeftFrontWheel"].Transform;
            rightFrontWheelTransform = Model.Bones["RightFrontWheel"].Transform;

            Material = new Material(new Vector4(0.05f, 0.05f, 0.05f, 1f),
                ContentManagerToLoadIn.Load<Texture2D>("Textures\\TankDogs\\Chassis\\buggy"),
                ContentManagerToLoadIn.Load<Texture2D>("Textures\\TankDogs\\Chassis\\buggy_specular"),
                20, null, null);

            // Starts the chassis at the owner's position; Update reads it back from PlayerPosition
            // every frame.
            this.Position = tank.Owner.PlayerPosition;

            exhaust.LoadContent();
            wheelStones.LoadContent();
            base.LoadContent(ContentManagerToLoadIn);
        }

        /// <summary>
        /// Only accumulates. Several calls before one Update add together, and nothing moves until
        /// Update consumes the total.
        /// </summary>
        public override void Move(Vector2 input)
        {
            // Steering is multiplied by input.Y, so the buggy cannot turn on the spot, and
            // reversing flips the turn direction.
            _lastMovement.X -= _turningSpeed * input.X * input.Y;
            // Forward input makes Z negative, which moves along the local forward axis (negative
            // Z).
            _lastMovement.Z -= tank.TankSpeed * input.Y;
            // Unlike the movement above, the steering is replaced on each call, so the wheels show
            // the latest input, up to 0.8 radians.
            wheelSteerMatrix = Matrix.CreateRotationX(input.X * 0.8f);
            steerAngle = input.X * 0.8f;
        }

        public override void OnSpawn(SpawnPoint spawnPoint)
        {
            base.OnSpawn(spawnPoint);

            leftExhaust.Active = true;
            rightExhaust.Active = true;
            // Moving the emitters to the spawn point makes their first particles start there.
            leftExhaust.Position = spawnPoint.Position;
            rightExhaust.Position = spawnPoint.Position;

            leftBackWheelStones.Active = true;
            rightBackWheelStones.Active = true;
            leftFrontWheelStones.Active = true;
            rightFrontWheelStones.Active = true;
            leftBackWheelStones.Position = spawnPoint.Position;
            rightBackWheelStones.Position = spawnPoint.Position;
            leftFrontWheelStones.Position = spawnPoint.Position;
            rightFrontWheelStones.Position = spawnPoint.Position;
        }

        /// <summary>
        /// Emitters are switched off before the base class handles the kill.
        /// </summary>
        public override void OnKill()
        {
            leftExhaust.Active = false;
            rightExhaust.Active = false;
            
            leftBackWheelStones.Active = false;
            rightBackWheelStones.Active = false;
            leftFrontWheelStones.Active = false;
            rightFrontWheelStones.Active = false;

            base.OnKill();
        }

        public override void Update(float dt)
        {
            this.Position = tank.Owner.PlayerPosition;

            WorldMatrix = Matrix.Identity;

            // Turns per-second input into this frame's step; e.g. Z = -100 with dt = 0.02 gives
            // -2.
            _lastMovement *= dt;

            _movingOrientation += _lastMovement.X;
            WorldMatrix *= Matrix.CreateRotationY(_movingOrientation);
            // Yaw has already been applied through the matrix, so X is cleared and the transform
            // below moves only along the rotated Z axis.
            _lastMovement.X = 0;

            Vector3 newLocation = this.Position + Vector3.Transform(_lastMovement, WorldMatrix);

            Vector3 resolvedPosition = newLocation;
            Vector3 newLocationWorldUp = WorldUpSafe;
            // Without a level, the unresolved location and the previous up vector are kept, and
            // WorldMatrix stays a pure yaw.
            if (((TDGamePlayState)GameStateManager.getInstance().GamePlay).CurrentLevel != null)
            {
                ((TDGamePlayState)GameStateManager.getInstance().GamePlay).CurrentLevel.CalculatePlayerPositioning(Position,
                    WorldUpSafe, newLocation, out resolvedPosition, out newLocationWorldUp, Player.CollisionRadius, this.tank.BoundingVolume.TopLevelBox, Player.CollisionHeightOffset);

                Vector3 forward = WorldMatrix.Forward;
                // Sets Y so that forward is perpendicular to the up vector (dot product zero).
                // E.g. up (0.6, 0.8, 0) and forward (1, 0, 0) give Y = -0.75, which normalises to
                // (0.8, -0.6, 0).
                forward.Y = -(forward.X * WorldUpSafe.X + forward.Z * WorldUpSafe.Z) / WorldUpSafe.Y;
                forward.Normalize();

                // The world matrix has only rotation; the translation is added separately from
                // Position.
                WorldMatrix = Matrix.CreateWorld(Vector3.Zero, forward, newLocationWorldUp);
            }

            // dist is the distance actually travelled. With no level loaded the resolved position
            // stays at the unadjusted new location.
            float dist = (Position - resolvedPosition).Length();
            // Wheel roll in radians per frame grows with distance travelled: 24 units gives 2
            // radians.
            float wheelTurn = dist / 12f;
            // Positive local Z means the buggy is reversing, which flips the roll direction. Left
            // and right wheels turn with opposite signs.
            int backwards = _lastMovement.Z > 0 ? 1 : -1;
            wheelRollMatrixLeft *= Matrix.CreateRotationZ(wheelTurn * -backwards);
            wheelRollMatrixRight *= Matrix.CreateRotationZ(wheelTurn * backwards);

            // Exhaust rate and size grow with speed. E.g. dist 3 over dt 0.02 is speed 150, giving
            // 52.5 particles per second and a base scale of 46.25; standing still gives 30 and 20.
            float ppS = (dist / dt) * 0.15f + 30;
            exhaust.BaseScale = (dist / dt) * 0.175f + 20;
            leftExhaust.ParticlesPerSecond = ppS;
            rightExhaust.ParticlesPerSecond = ppS;

            // Exhaust outlets sit 11.5 units to either side, 28 up and 22 behind the resolved
            // position, measured in the chassis's tilted frame.
            Vector3 EmitterLeftPosition = resolvedPosition - 11.5f * WorldMatrix.Right + 28 * WorldMatrix.Up - 22 * WorldMatrix.Forward;
            Vector3 EmitterRightPosition = resolvedPosition + 11.5f * WorldMatrix.Right + 28 * WorldMatrix.Up - 22 * WorldMatrix.Forward;
            Vector3 EmitterDirection = WorldMatrix.Backward;
            EmitterDirection *= 20f;

            leftExhaust.Update(dt, EmitterLeftPosition, EmitterDirection);
            rightExhaust.Update(dt, EmitterRightPosition, EmitterDirection);

            // Stone spray depends only on speed, so a stationary buggy emits none.
            ppS = ((dist / dt) * 0.25f);
            leftBackWheelStones.ParticlesPerSecond = ppS;
            rightBackWheelStones.ParticlesPerSecond = ppS;
            leftFrontWheelStones.ParticlesPerSecond = ppS;
            rightFrontWheelStones.ParticlesPerSecond = ppS;

            Vector3 positionOffset = 1f * WorldMatrix.Up;
            Vector3 fromCenterBackward = -16 * WorldMatrix.Forward;
            Vector3 fromCenterForward = 16 * WorldMatrix.Forward;
            Vector3 wheelOffsetSide = 16f * WorldMatrix.Right;

            // Stones are thrown mostly upward with a slight forward push. The pair fed turnVelo
            // below has that direction turned about world Y by the steering angle.
            Vector3 velo = 5f * WorldMatrix.Forward + 20f * WorldMatrix.Up;
            Vector3 turnVelo = Vector3.Transform(velo, Matrix.CreateRotationY(-steerAngle));
            leftBackWheelStones.Update(dt, resolvedPosition + positionOffset - wheelOffsetSide + fromCenterForward, velo);
            rightBackWheelStones.Update(dt, resolvedPosition + positionOffset + wheelOffsetSide + fromCenterForward, velo);
            leftFrontWheelStones.Update(dt, resolvedPosition + positionOffset - wheelOffsetSide + fromCenterBackward, turnVelo);
            rightFrontWheelStones.Update(dt, resolvedPosition + positionOffset + wheelOffsetSide + fromCenterBackward, turnVelo);

            // The resolved state is committed only after all effects have used it, and the new
            // position is written back so the owner and chassis stay in step.
            this.Position = resolvedPosition;
            WorldUpSafe = newLocationWorldUp;
            tank.Owner.PlayerPosition = Position;

            // Cleared so the next frame sees only new Move input.
            _lastMovement = Vector3.Zero;


            // Each wheel mesh's parent bone gets the accumulated roll placed before its bind
            // transform.
            Bones[Model.Meshes["LeftBackWheel"].ParentBone.Index] = wheelRollMatrixLeft * leftBackWheelTransform;
            Bones[Model.Meshes["RightBackWheel"].ParentBone.Index] = wheelRollMatrixRight * rightBackWheelTransform;
            // Front wheels also get the steering rotation, applied after the roll in the wheel's
            // local space.
            Bones[Model.Meshes["LeftFrontWheel"].ParentBone.Index] = wheelRollMatrixLeft * wheelSteerMatrix * leftFrontWheelTransform;
            Bones[Model.Meshes["RightFrontWheel"].ParentBone.Index] = wheelRollMatrixRight * wheelSteerMatrix * rightFrontWheelTransform;
        }
    }
}
