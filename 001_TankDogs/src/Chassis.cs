/*
 * Tank chassis entities: an abstract base holds the stat multipliers, the dog mount point and the
 * yaw angle, and a chain-track variant turns driving input into movement, track animation and
 * particles. Input reaches Chains through Move, which only accumulates rates. Update then scales
 * them by the frame time, advances yaw and position, and asks the current level to fit the tank to
 * the terrain. It then places exhaust and stone emitters relative to the resulting orientation.
 * OnSpawn and OnKill switch the emitters on and off, and Draw refreshes the drawn model from the
 * morphing track model.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using XnInSightFramework;

namespace TankDogs
{
    abstract class Chassis : Entity
    {
        /// <summary>
        /// Stat multipliers start at 1.0, so a subclass that sets none leaves the tank's stats
        /// unchanged; only the read-only getters below expose them.
        /// </summary>
        protected float _SpeedMultiplier = 1.0f;
        protected float _DamageMultiplier = 1.0f;
        protected float _DefenseMultiplier = 1.0f;
        protected float _HealthMultiplier = 1.0f;

        protected Tank tank;
        /// <summary>
        /// The point exposed as DogPoint; Chains sets it to (0, 17, 3).
        /// </summary>
        protected Vector3 _dogPoint;

        /// <summary>
        /// Yaw in radians about the Y axis; Chains adds each frame's turn to it and builds its
        /// rotation from it.
        /// </summary>
        protected float _movingOrientation;

        public Chassis(Tank tank)
        {
            this.tank = tank;
            _dogPoint = new Vector3();

            WorldMatrix = Matrix.Identity;
            Position = new Vector3(0.0f, 0.0f, 0.0f);
        }

        /// <summary>
        /// Converts the spawn direction into the Y rotation that turns Vector3.Forward onto it.
        /// Example: Forward (0,0,-1) gives d = 0 and an angle of 0. Backward (0,0,1) gives d =
        /// (0,0,-2), atan2(-2,0) = -pi/2 and an angle of pi. Right (1,0,0) gives d = (-1,0,-1),
        /// atan2 = -3pi/4 and an angle of 3pi/2, which rotates Forward to Right.
        /// </summary>
        public virtual void OnSpawn(SpawnPoint spawnPoint)
        {
            Position = spawnPoint.Position;

            // Zeroing Y before normalising keeps the angle a pure yaw even when the spawn
            // direction is tilted.
            spawnPoint.Orientation.Y = 0.0f;
            spawnPoint.Orientation.Normalize();
            Vector3 d = Vector3.Forward - spawnPoint.Orientation;

            _movingOrientation = -2 * (float)Math.Atan2(d.Z, d.X);
        }

        public virtual void OnKill() { }

        /// <summary>
        /// In Chains, X turns and Y drives, and the call only accumulates input for the next
        /// Update.
        /// </summary>
        public abstract void Move(Vector2 input);


        public float SpeedMultiplier { get { return _SpeedMultiplier; } }
        public float DamageMultiplier { get { return _DamageMultiplier; } }
        public float DefenseMultiplier { get { return _DefenseMultiplier; } }
        public float HealthMultiplier { get { return _HealthMultiplier; } }
        public Vector3 DogPoint { get { return _dogPoint; } }
        public float OrientationAngle { get { return _movingOrientation; } }
        public Tank Tank { get { return tank; } }
    }

    /// <summary>
    /// Chain-track chassis with speed 0.9, damage 1.1 and defense 1.15, whose left and right morph
    /// values scroll to animate each chain separately.
    /// </summary>
    class Chains : Chassis
    {
        private KeyMorphingModel chains;

        /// <summary>
        /// Scroll phase of each chain, wrapped into [0, 1] every Update and written to the morph
        /// model as weights 1 and 2.
        /// </summary>
        private float leftChainMorphValue, rightChainMorphValue;

        /// <summary>
        /// Terrain up vector from the previous Update; it starts as world up and is replaced by the
        /// level's adapted up each frame.
        /// </summary>
        private Vector3 WorldUpSafe = Vector3.Up;

        private float _turningSpeed;
        /// <summary>
        /// Accumulated input: X holds the turn rate and Z the drive rate. Update multiplies both by
        /// dt, consumes them and resets them to zero.
        /// </summary>
        private Vector3 _latestMovement;



        private Exhaust exhaust;
        private Emitter leftExhaust, rightExhaust;

        private WheelStones wheelStones;
        private Emitter leftStones, rightStones;

        /// <summary>
        /// Initialise runs from the constructor, so the emitters and the morph model exist before
        /// LoadContent is called.
        /// </summary>
        public Chains(Tank tank)
            : base(tank)
        {
            _turningSpeed = 3.0f;
            _SpeedMultiplier = 0.9f;
            _DamageMultiplier = 1.1f;
            _DefenseMultiplier = 1.15f;

            _dogPoint = new Vector3(0.0f, 17.0f, 3.0f);

            Initialise();
        }

        /// <summary>
        /// Rebuilds the emitters and morph model and zeroes the yaw. The emitters start at the
        /// owner's current position.
        /// </summary>
        public override void Initialise()
        {
            base.Initialise();
            _latestMovement = new Vector3();

            _movingOrientation = 0.0f;
            _dogPoint = new Vector3(0.0f, 17.0f, 3.0f);

            wheelStones = new WheelStones();
            leftStones = new Emitter(wheelStones, 20, tank.Owner.PlayerPosition);
            rightStones = new Emitter(wheelStones, 20, tank.Owner.PlayerPosition);

            exhaust = new Exhaust();
            leftExhaust = new Emitter(exhaust, 100, tank.Owner.PlayerPosition);
            rightExhaust = new Emitter(exhaust, 100, tank.Owner.PlayerPosition);

            List<string> toUse = new List<string>();
            toUse.Add("Models\\TankDogs\\Chassis\\Chains1");
            toUse.Add("Models\\TankDogs\\Chassis\\Chains2");
            toUse.Add("Models\\TankDogs\\Chassis\\Chains3");
            chains = new KeyMorphingModel(toUse);
        }

        /// <summary>
        /// Must follow Initialise, because it loads the morph model before reading ModelToDraw;
        /// base.LoadContent runs last, after Model and Material are assigned.
        /// </summary>
        public override void LoadContent(ContentManager ContentManagerToLoadIn)
        {
            chains.LoadContent();
            Model = chains.ModelToDraw;

            leftChainMorphValue = 0.0f;
            rightChainMorphValue = 0.0f;

            Material = new Material(new Vector4(0.05f, 0.05f, 0.05f, 1.0f), ContentManagerToLoadIn.Load<Texture2D>("Textures\\TankDogs\\Chassis\\Chains"), ContentManagerToLoadIn.Load<Texture2D>("Textures\\TankDogs\\Chassis\\Chains_specular"), 20.0f, null, null);

            Position = tank.Owner.PlayerPosition;

            exhaust.LoadContent();

            wheelStones.LoadContent();

            base.LoadContent(ContentManagerToLoadIn);
        }

        /// <summary>
        /// Activates all four emitters at the spawn point; OnKill deactivates them, so a dead tank
        /// emits no particles.
        /// </summary>
        public override void OnSpawn(SpawnPoint spawnPoint)
        {
            base.OnSpawn(spawnPoint);

            leftExhaust.Active = true;
            rightExhaust.Active = true;
            leftExhaust.Position = spawnPoint.Position;
            rightExhaust.Position = spawnPoint.Position;

            leftStones.Active = true;
            rightStones.Active = true;
            leftStones.Position = spawnPoint.Position;
            rightStones.Position = spawnPoint.Position;
        }

        public override void OnKill()
        {
            leftExhaust.Active = false;
            rightExhaust.Active = false;

            leftStones.Active = false;
            rightStones.Active = false;

            base.OnKill();
        }

        /// <summary>
        /// Accumulates rather than assigns, so several calls in one frame add up. Subtracting
        /// input.Y puts forward input on -Z, which becomes Vector3.Forward once rotated in Update;
        /// subtracting input.X makes positive X reduce the yaw.
        /// </summary>
        public override void Move(Vector2 input)
        {
            _latestMovement.X -= _turningSpeed * input.X; // Rotation
            _latestMovement.Z -= tank.TankSpeed * input.Y; // Movement
        }

        public override void Update(float dt)
        {
            WorldMatrix = Matrix.Identity;

            // Turns the accumulated per-second rates into this frame's turn and travel; e.g. a
            // drive rate of -200 with dt 0.05 becomes a Z step of -10.
            _latestMovement *= dt;

            // Driving moves both chains alike, while turning moves them in opposite directions.
            // Example: Z = -10 and X = 0 give -1.5 for both; X = 0.1 alone gives +0.3 left and
            // -0.3 right.
            float leftMorph = 0.15f * _latestMovement.Z + 3.0f * _latestMovement.X;
            float rightMorph = 0.15f * _latestMovement.Z - 3.0f * _latestMovement.X;

            leftChainMorphValue -= leftMorph;
            rightChainMorphValue -= rightMorph;

            // Wraps the phases into [0, 1] so the animation loops: 0.95 minus a morph of -0.1
            // reaches 1.05 and wraps to 0.05.
            while (leftChainMorphValue > 1.0f)
                leftChainMorphValue--;
            while (leftChainMorphValue < 0.0f)
                leftChainMorphValue++;
            while (rightChainMorphValue > 1.0f)
                rightChainMorphValue--;
            while (rightChainMorphValue < 0.0f)
                rightChainMorphValue++;

            // A new weights array is assigned only when a phase differs from the model's value by
            // more than 0.1, so the morph values change in steps rather than every frame.
            if (System.Math.Abs(chains.MorphValues[1] - leftChainMorphValue) > 0.1f ||
                System.Math.Abs(chains.MorphValues[2] - rightChainMorphValue) > 0.1f)
                chains.MorphValues = new float[] { 0.0f, leftChainMorphValue, rightChainMorphValue };

            // The turn goes into the yaw and is then cleared, so the transform below moves the
            // tank only along its rotated Z axis.
            _movingOrientation += _latestMovement.X;
            WorldMatrix *= Matrix.CreateRotationY(_movingOrientation);
            _latestMovement.X = 0.0f;

            // WorldMatrix is a pure rotation here, so the transform only rotates the step into
            // world space.
            Vector3 proposedPosition = Position + Vector3.Transform(_latestMovement, WorldMatrix);

            Vector3 adaptedPosition = proposedPosition;
            Vector3 adaptedWorldUp = WorldUpSafe;

            // Without a loaded level no terrain adjustment runs, and the tank moves to the
            // proposed position with its up vector unchanged.
            if (((TDGamePlayState)GameStateManager.getInstance().GamePlay).CurrentLevel != null)
            {
                ((TDGamePlayState)GameStateManager.getInstance().GamePlay).CurrentLevel.CalculatePlayerPositioning(Position, WorldUpSafe, proposedPosition,
                     out adaptedPosition, out adaptedWorldUp, Player.CollisionRadius, tank.BoundingVolume.TopLevelBox, Player.CollisionHeightOffset);

                // Tilts the forward vector into the plane perpendicular to the previous up.
                // Solving f·up = 0 for f.Y gives this formula, which needs WorldUpSafe.Y to be
                // nonzero. The resulting matrix has no translation; the position is added
                // separately wherever offsets are built below.
                Vector3 f = WorldMatrix.Forward;
                f.Y = -(f.X * WorldUpSafe.X + f.Z * WorldUpSafe.Z) / WorldUpSafe.Y;
                f.Normalize();

                WorldMatrix = Matrix.CreateWorld(new Vector3(), f, adaptedWorldUp);
            }


            // Dividing by dt turns the per-frame morph back into a per-second speed, and +30 keeps
            // exhaust flowing at idle. Example: both morphs at -1.5 with dt 0.05 give 3 / 0.05 *
            // 1.2 + 30 = 102 particles per second, and a scale of 60 * 0.55 + 20 = 53.
            float particlesPerSecond = (System.Math.Abs(leftMorph) + System.Math.Abs(rightMorph)) / dt * 1.2f
                + 30.0f;

            exhaust.BaseScale = (System.Math.Abs(leftMorph) + System.Math.Abs(rightMorph)) / dt * 0.55f + 20.0f;
            leftExhaust.ParticlesPerSecond = particlesPerSecond;
            rightExhaust.ParticlesPerSecond = particlesPerSecond;

            // The exhaust pipes sit 3 units either side of centre, 7.5 up and 22 behind, and blow
            // backwards at length 15.
            Vector3 leftPosition = adaptedPosition - 3 * WorldMatrix.Right + 7.5f * WorldMatrix.Up - 22 * WorldMatrix.Forward;
            Vector3 rightPosition = adaptedPosition + 3 * WorldMatrix.Right + 7.5f * WorldMatrix.Up - 22 * WorldMatrix.Forward;
            Vector3 direction = WorldMatrix.Backward;
            direction *= 15;
            leftExhaust.Update(dt, leftPosition, direction);
            rightExhaust.Update(dt, rightPosition, direction);

            // Stones have no idle rate, so a tank at rest throws none.
            leftStones.ParticlesPerSecond = ((System.Math.Abs(leftMorph) + System.Math.Abs(rightMorph)) / dt * 1.0f);
            rightStones.ParticlesPerSecond = ((System.Math.Abs(leftMorph) + System.Math.Abs(rightMorph)) / dt * 1.0f);

            Vector3 WheelToUse = 1.0f * WorldMatrix.Up;
            Vector3 leftWheelToUse;
            // A negative morph (driving forward) throws stones from 16 units behind centre,
            // otherwise from 22 ahead. Each chain chooses alone, so on a spot turn the two chains
            // use opposite ends.
            if (leftMorph < 0.0f)
                leftWheelToUse = (-16.0f) * WorldMatrix.Forward;
            else
                leftWheelToUse = (22.0f) * WorldMatrix.Forward;

            Vector3 rightWheelToUse;
            if (rightMorph < 0.0f)
                rightWheelToUse = (-16.0f) * WorldMatrix.Forward;
            else
                rightWheelToUse = (22.0f) * WorldMatrix.Forward;

            Vector3 Wheel = 16.0f * WorldMatrix.Right;
            Vector3 WheelDirection = 5 * WorldMatrix.Forward + 20.0f * WorldMatrix.Up;
            leftStones.Update(dt, adaptedPosition + WheelToUse - Wheel + leftWheelToUse, WheelDirection);
            rightStones.Update(dt, adaptedPosition + WheelToUse + Wheel + rightWheelToUse, WheelDirection);

            // Position is committed only after every offset has used adaptedPosition. WorldUpSafe
            // becomes the up for next frame's tilt, and the owner's PlayerPosition is kept in
            // step.
            Position = adaptedPosition;
            WorldUpSafe = adaptedWorldUp;

            tank.Owner.PlayerPosition = Position;
            _latestMovement = Vector3.Zero;
        }

        public override void Draw(AbstractCamera cam)
        {
            // Morph changes in Update can change the model to draw, so it is fetched again on each
            // draw.
            Model = chains.ModelToDraw;
            base.Draw(cam);
        }
    }
}
