/*
 * Defines an abstract base for tank weapons and a hit-event argument type. A Weapon holds its tank
 * and a Projectiles collection that it only reads, so a derived class must set it before
 * LoadContent, Update, Fire or OnKill. The fire position and direction are likewise set by derived
 * classes. Update counts down a reload timer and advances the projectiles. Fire launches a
 * projectile only when the weapon is ready and the game mode lets the tank's owner shoot, then
 * raises OnFired. OnKill aborts every projectile by index.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using XnInSightFramework;

namespace TankDogs
{
    abstract class Weapon : Entity
    {
        protected Tank _tank;

        protected Projectiles _projectiles;

        protected Vector3 firePosition;
        protected Vector3 fireDirection;

        /// <summary>
        /// Starts at 0 with readyToFire false, so the first Update makes the weapon ready and loads
        /// the timer with fireDelay for the next countdown.
        /// </summary>
        float timeTillReadyToFire = 0;
        bool readyToFire;

        Vector3 _target = Vector3.Zero;

        public event EventHandler<FireEventArgs> OnFired;

        /// <summary>
        /// Stat multipliers default to 1 and are exposed read-only below; only derived classes can
        /// change them.
        /// </summary>
        protected float _SpeedMultiplier = 1;
        protected float _DamageMultiplier = 1;
        protected float _DefenseMultiplier = 1;
        protected float _HealthMultiplier = 1;

        protected float fireDelay = 0.2f;


        public Weapon(Tank tank)
        {
            _tank = tank;
        }
        public override void LoadContent(ContentManager ContentManagerToLoadIn)
        {
            _projectiles.LoadContent(ContentManagerToLoadIn);   
            base.LoadContent(ContentManagerToLoadIn);
        }
        public override void UnloadContent()
        {
        }

        public virtual void OnSpawn(SpawnPoint spawnPoint)
        {
    
        }
        public virtual void OnKill()
        {
            for (int i = 0; i < _projectiles.Count; i++)
            {
                _projectiles.Abort(i);
            }
        }

        public override void Update(float dt)
        {
            // After Fire clears readyToFire, the timer counts down from fireDelay. With 0.2 and dt
            // = 0.06 the values go 0.14, 0.08, 0.02, -0.04, so the weapon is ready on the fourth
            // Update. Any overshoot below zero is discarded when the timer is reset.
            if (!readyToFire)
            {
                timeTillReadyToFire -= dt;
                if (timeTillReadyToFire <= 0)
                {
                    readyToFire = true;
                    timeTillReadyToFire = fireDelay;
                }
            }
         

            _projectiles.Update(dt);
        }
        public virtual void Fire()
        {

            // GamePlay is cast to TDGamePlayState, so this throws InvalidCastException if the
            // current gameplay state is another type.
            if (readyToFire && ((TDGamePlayState)GameStateManager.getInstance().GamePlay).GameMode.PlayerAllowedToShot(_tank.Owner))
            {
                _projectiles.Fire(firePosition, fireDirection);
                    readyToFire = false;
                // Raised only after the projectile is fired and the ready flag cleared, carrying
                // the tank's owner.
                if (OnFired != null) OnFired(this, new FireEventArgs(_tank.Owner));
            }
        }
        


        public Vector3 Target
        {
            get { return _target; }
            set { _target = value; } 
        }

        public Projectiles Projectiles
        {
            get { return _projectiles; }
        }
        public Vector3 FirePosition
        {
            get { return firePosition; }
        }

        public float SpeedMultiplier
        {
            get { return _SpeedMultiplier; }
        }
        public float DamageMultiplier
        {
            get { return _DamageMultiplier; }
        }
        public float DefenseMultiplier
        {
            get { return _DefenseMultiplier; }
        }
        public float HealthMultiplier
        {
            get { return _HealthMultiplier; }
        }
        public bool ReadyToFire
        {
            get { return readyToFire; }
        }

        public Tank Tank
        {
            get { return _tank; }
        }
    }

    /// <summary>
    /// Carries the bounding volume that was hit and the player credited with the hit.
    /// </summary>
    class HitEventArgs : EventArgs
    {
        public AbstractBoundingVolume Target;
        public Player Scorer;

        public HitEventArgs(AbstractBoundingVolume Target, Player Scorer)
        {
            this.Target = Target;
            this.Scorer = Scorer;
        }

    }
}
