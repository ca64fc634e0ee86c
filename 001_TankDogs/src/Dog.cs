using Microsoft.Xna.Framework;
using XnInSightFramework;

namespace TankDogs
{
    /// <summary>
    /// Base for the tank's rider; subclasses set the multipliers and the weapon point, the place on
    /// the dog where the weapon sits.
    /// </summary>
    abstract class Dog : Entity
    {
        protected float _SpeedMultiplier = 1.0f;
        protected float _DamageMultiplier = 1.0f;
        protected float _DefenseMultiplier = 1.0f;
        protected float _HealthMultiplier = 1.0f;

        protected Tank tank;
        protected Vector3 _weaponPoint;

        public Dog(Tank tank)
        {
            this.tank = tank;
            _weaponPoint = new Vector3();
        }

        public virtual void OnSpawn(SpawnPoint spawnPoint) { }

        public virtual void OnKill() { }

        public float SpeedMultiplier { get { return _SpeedMultiplier; } }
        public float DamageMultiplier { get { return _DamageMultiplier; } }
        public float DefenseMultiplier { get { return _DefenseMultiplier; } }
        public float HealthMultiplier { get { return _HealthMultiplier; } }
        public Vector3 WeaponPoint { get { return _weaponPoint; } }
        public Tank Tank { get { return tank; } }
    }
}
