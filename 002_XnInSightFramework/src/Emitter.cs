using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace XnInSightFramework
{
    /// <summary>
    /// Spreads particles evenly over time and along the path from the previous to the new position,
    /// carrying unused time into the next frame.
    /// </summary>
    public class Emitter
    {
        #region Fields

        ParticleSystem particleSystem;

        // How many particles get created every second.
        float particlesPerSecond;

        Vector3 previousPosition;


        // If a particle needs less time than we have before the end of 
        // this frame, we store that value here. We can then make sure
        // it gets drawn at the right time.
        float timeLeftOver;

        bool active = false;
        #endregion
        public Emitter(ParticleSystem particleSystem,
                             float particlesPerSecond,  
                             Vector3 initialPosition)
        {
            this.particleSystem = particleSystem;
            ParticlesPerSecond = particlesPerSecond;

            previousPosition = initialPosition;
        }

        public void Update(float dt, Vector3 newPosition, Vector3 velocity)
        {
            // When the emitter is inactive, the rate is zero or no time has passed, the leftover
            // time is dropped, so a reactivated emitter does not start with a burst.
            if (dt > 0 && active == true && particlesPerSecond != 0)
            {
                float timeToSpend = timeLeftOver + dt;

                // Counter for looping over the time interval.
                float currentTime = -timeLeftOver;

                // Calculate how long it takes to make one new particle.
                float timePerParticle = 1 / particlesPerSecond;

                // We might have enough time to draw several particles.
                while (timeToSpend > timePerParticle)
                {
                    // Work out the exact position which this particle should have been
                    // created at. This will be somewhere in between the previous and
                    // current positions, so we use interpolation to calculate it.
                    currentTime += timePerParticle;
                    // Example at 10 per second: leftover 0.08 and dt 0.05 give 0.13 to spend. The
                    // first particle is at currentTime 0.02 (mu 0.4), and 0.03 carries over.
                    timeToSpend -= timePerParticle;

                    // Fraction of this frame's movement at which the particle belongs. It stays
                    // within 0 to 1 while the rate is unchanged between frames.
                    float mu = currentTime / dt;

                    Vector3 position = Vector3.Lerp(previousPosition,
                                                         newPosition, mu);

                    // Tell the particle system to create a new particle.
                    particleSystem.AddParticle(position, velocity);

                }

                // Store any time we didn't use, so it can be part of the next frame.
                timeLeftOver = timeToSpend;
            }
            else
            {
                timeLeftOver = 0;
            }


            // Updated even when inactive, so a reactivated emitter does not interpolate from a
            // stale position.
            previousPosition = newPosition;
        }

        #region Properties

        // How many particles get created every second.
        public float ParticlesPerSecond
        {
            get { return particlesPerSecond; }
            set { particlesPerSecond = value; }
        }

        public Vector3 Position
        {
            get { return previousPosition; }
            // Moves the interpolation start point; the next Update lerps from here.
            set { previousPosition = value; }
        }

        public bool Active
        {
            get { return active; }
            set { active = value; }
        }
        #endregion

    }
}
