/*
 * Configures the cannon smoke particle effect. The constructor does nothing, and
 * InitializeSettings only assigns the texture path and the limits inherited from ParticleSystem:
 * up to 1500 particles that live 1.5 seconds each, random spin, a gravity of +0.3 on the y axis,
 * and sizes that grow from 7–13 at the start to 13–26 at the end.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XnInSightFramework;

namespace TankDogs
{
    class CannonSmoke : ParticleSystem
    {
        public CannonSmoke()
        {
            
        }

        protected override void InitializeSettings()
        {
            TexturePath = "Textures\\TankDogs\\Particles\\Smoke";

            MaxParticles = 1500;

            LifeTime = TimeSpan.FromSeconds(1.5);

            MinHorizontalVelocity = 0;
            MaxHorizontalVelocity = .1f;

            MinVerticalVelocity = .1f;
            // Vertical start velocity is fixed at 0.1 because min equals max, while horizontal
            // velocity ranges from 0 to 0.1.
            MaxVerticalVelocity = .1f;


            Gravity = new Vector3(0, .3f, 0);
            
            EndVelocity = .75f;

            MinRotateSpeed = -1;
            MaxRotateSpeed = 1;

            MinStartSize = 7;
            MaxStartSize = 13;

            MaxColor = Color.White;
            MinColor = Color.Gray;

            StartColor = new Color(255, 255, 255, 255);
            // The end colour keeps alpha 100 of 255 (about 39%), against a fully opaque start.
            EndColor   = new Color(255, 255, 255, 100);

            MinEndSize = 13;
            MaxEndSize = 26;

        }
    }
}
