/*
 * Configures the particle system used for cannon explosions: up to 2000 particles in shades
 * between Gray and DarkGray, each living two seconds. Particles spread sideways at 20 to 30 and
 * vertically between -20 and 20, rotate at up to one unit either way, grow from 30–40 to 100–200
 * in size, and fade from alpha 255 to 100.
 */
using System;
using XnInSightFramework;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TankDogs
{
    class CannonExplosion : ParticleSystem
    {
        public CannonExplosion()
        {
        }

        protected override void InitializeSettings()
        {
            TexturePath = "Textures\\TankDogs\\Particles\\Explosion";
            MaxParticles = 2000;
            LifeTime = TimeSpan.FromSeconds(2);
            MinHorizontalVelocity = 20;
            MaxHorizontalVelocity = 30;
            MinVerticalVelocity = -20;
            MaxVerticalVelocity = 20;
            Gravity = new Vector3(0, 0.3f, 0);
            EndVelocity = 0;
            MinRotateSpeed = -1;
            MaxRotateSpeed = 1;
            MinStartSize = 30;
            MaxStartSize = 40;
            MaxColor = Color.DarkGray;
            MinColor = Color.Gray;
            StartColor = new Color(255, 255, 255, 255);
            EndColor = new Color(255, 255, 255, 100);
            MinEndSize = 100;
            MaxEndSize = 200;
            // Source-alpha with a destination of One is additive blending: each particle's colour,
            // scaled by its alpha, is added onto whatever is already drawn behind it.
            SourceBlend = Blend.SourceAlpha;
            DestinationBlend = Blend.One;
        }
    }
}
