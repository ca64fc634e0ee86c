/*
 * Sets up small, short-lived smoke puffs: up to 250 particles lasting half a second that rise
 * slowly with a slight upward pull and keep three quarters of their speed at the end. They grow
 * from 0.2–0.3 to 0.3–1.7 in size, and their alpha fades from 255 to 100.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XnInSightFramework;

namespace TankDogs
{
    class Exhaust : ParticleSystem
    {

        public Exhaust()
        {
        }

        protected override void InitializeSettings()
        {
            this.TexturePath = @"Textures\TankDogs\Particles\Smoke";
            this.MaxParticles = 250;
            this.LifeTime = TimeSpan.FromSeconds(0.5);
            this.MinHorizontalVelocity = 0f;
            this.MaxHorizontalVelocity = 0.1f;
            this.MinVerticalVelocity = 0.1f;
            this.MaxVerticalVelocity = 0.1f;
            this.Gravity = new Vector3(0f, 0.3f, 0f);
            this.EndVelocity = 0.75f;
            this.MinRotateSpeed = -1f;
            this.MaxRotateSpeed = 1f;
            this.MinStartSize = 0.2f;
            this.MaxStartSize = 0.3f;
            this.MaxColor = Color.White;
            this.MinColor = Color.DarkGray;
            this.StartColor = new Color(255, 255, 255, 255);
            this.EndColor = new Color(255, 255, 255, 100);
            this.MinEndSize = 0.3f;
            this.MaxEndSize = 1.7f;
        }
    }
}
