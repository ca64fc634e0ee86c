/*
 * Uses a small particle system to check emission and ageing: eight slots, a one-second life,
 * downward gravity, growing size and fading alpha. The emitter test traces how particles are
 * spaced by time and placed along the path moved in a frame. The ageing test traces motion, size,
 * colour and death through the manager's update. Each test clears the ParticleSystemManager when
 * done.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace XnInSightFramework.Tests
{
    public class ParticleTests : GameTest
    {
        public class Puffs : ParticleSystem
        {
            protected override void InitializeSettings()
            {
                TexturePath = "DrawingSampleTexture";
                MaxParticles = 8;
                LifeTime = TimeSpan.FromSeconds(1);
                Gravity = new Vector3(0, -10, 0);
                EndVelocity = 0;
                MinStartSize = MaxStartSize = 2;
                MinEndSize = MaxEndSize = 6;
                StartColor = new Color(255, 255, 255, 255);
                EndColor = new Color(255, 255, 255, 0);
            }
        }

        [Fact]
        public void EmitterSpreadsParticlesOverTimeAndPath()
        {
            Puffs puffs = new Puffs();
            // The emitter makes ten particles per second, starting at the origin. It starts
            // inactive, so the first half second emits nothing.
            Emitter emitter = new Emitter(puffs, 10, Vector3.Zero);
            emitter.Update(0.5f, new Vector3(10, 0, 0), Vector3.Zero);
            Assert.Equal(0, puffs.ParticleCount);

            emitter.Active = true;
            // Active for 0.35 s while moving from 10 to 35, particles fall at 0.1, 0.2 and 0.3 s.
            // That is 2/7, 4/7 and 6/7 of the 25 units: 17.143, 24.286 and 31.429.
            emitter.Update(0.35f, new Vector3(35, 0, 0), Vector3.Zero);
            Assert.Equal(3, puffs.ParticleCount);
            Assert.Equal(17.143f, puffs.GetPosition(0).X, 3);
            Assert.Equal(31.429f, puffs.GetPosition(2).X, 3);

            // The 0.05 s left over places the next particle half way along the next frame.
            emitter.Update(0.1f, new Vector3(45, 0, 0), Vector3.Zero);
            Assert.Equal(4, puffs.ParticleCount);
            // 0.05 s into the 0.1 s step gives 35 + 10 × 0.5 = 40.
            Assert.Equal(40, puffs.GetPosition(3).X, 3);
            ParticleSystemManager.GetInstance().Clear();
        }

        [Fact]
        public void ParticlesAgeGrowFadeFallAndDie()
        {
            Puffs puffs = new Puffs();
            // Ten requests into eight slots: the two extra particles are dropped.
            for (int i = 0; i < 10; i++) puffs.AddParticle(Vector3.Zero, new Vector3(0, 4, 0));
            Assert.Equal(8, puffs.ParticleCount);

            ParticleSystemManager.GetInstance().Update(0.5f);
            // Velocity 4 slowing to 0 covers 4 * 0.5 * 0.75 = 1.5; gravity pulls 0.5 * 10 * 0.25 = 1.25.
            Assert.Equal(0.25f, puffs.GetPosition(0).Y, 3);
            // Half way through the one-second life, size has gone from 2 to 6, giving 4, and alpha
            // from 255 to 0, giving about 127.
            Assert.Equal(4, puffs.GetSize(0), 3);
            Assert.InRange(puffs.GetColor(0).A, 126, 129);

            // BaseScale multiplies the size read back: 4 × 10 = 40.
            puffs.BaseScale = 10;
            Assert.Equal(40, puffs.GetSize(0), 3);

            // Another 0.6 s brings the age to 1.1 s, past the one-second life.
            ParticleSystemManager.GetInstance().Update(0.6f);
            Assert.Equal(0, puffs.ParticleCount);
            ParticleSystemManager.GetInstance().Clear();
        }
    }
}
