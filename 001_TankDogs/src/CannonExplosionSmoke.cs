/*
 * Sets up the smoke of a cannon explosion: up to 200 light-gray to white particles that live 4
 * seconds, spread sideways at up to 50 units per second and vertically between -10 and 50, and are
 * pulled down by gravity of 20. They slow to a stop by the end of life and swell from size 10 to
 * between 100 and 200.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XnInSightFramework;

namespace TankDogs
{
    class CannonExplosionSmoke : ParticleSystem
    {

        public CannonExplosionSmoke() 
        {
        }

        protected override void InitializeSettings()
        {
            this.TexturePath = @"Textures\TankDogs\Particles\Smoke";
            this.MaxParticles = 200;
            this.LifeTime = TimeSpan.FromSeconds(4);
            this.MinHorizontalVelocity = 0f;
            this.MaxHorizontalVelocity = 50f;
            this.MinVerticalVelocity = -10f;
            this.MaxVerticalVelocity = 50f;
            this.Gravity = new Vector3(0f, -20f, 0f);
            this.EndVelocity = 0f;
            this.MinColor = Color.LightGray;
            this.MaxColor = Color.White;
            this.MinRotateSpeed = -2;
            this.MaxRotateSpeed = 2;
            this.MinStartSize = 10f;
            this.MaxStartSize = 10f;
            this.MinEndSize = 100f;
            this.MaxEndSize = 200f;
        }
    }
}
