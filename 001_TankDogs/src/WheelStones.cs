using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XnInSightFramework;

namespace TankDogs
{
    /// <summary>
    /// Small stones thrown up by wheels and chains; they fly off and fall back quickly.
    /// </summary>
    class WheelStones : ParticleSystem
    {
        public WheelStones()
        {
        }

        protected override void InitializeSettings()
        {
            this.TexturePath = @"Textures\TankDogs\Particles\Stone";
            this.MaxParticles = 400;
            this.LifeTime = TimeSpan.FromSeconds(0.8);
            this.MinHorizontalVelocity = 5f;
            this.MaxHorizontalVelocity = 20f;
            this.MinVerticalVelocity = 10f;
            this.MaxVerticalVelocity = 30f;
            // Negative Y gravity pulls the stones back down.
            this.Gravity = new Vector3(0f, -150f, 0f);
            this.EndVelocity = 0.5f;
            this.MinRotateSpeed = -4f;
            this.MaxRotateSpeed = 4f;
            this.MinStartSize = 1.5f;
            this.MaxStartSize = 3f;
            this.MinEndSize = 1.5f;
            this.MaxEndSize = 3f;
            this.MinColor = Color.DimGray;
            this.MaxColor = Color.SaddleBrown;
            this.StartColor = new Color(255, 255, 255, 255);
            this.EndColor = new Color(255, 255, 255, 200);
        }
    }
}
