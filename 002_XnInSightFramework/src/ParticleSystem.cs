/*
 * Manages one pool of short-lived textured particles. Each particle stores only its start
 * position, its start velocity, its birth time and four random bytes. Position, size, colour and
 * rotation are worked out again from its age every time they are needed. The constructor reads the
 * subclass settings and registers the system with ParticleSystemManager. LoadContent must run
 * before Draw, because Draw uses the texture, effect and blend state it creates. Update advances
 * the shared clock and drops expired particles, and Draw builds one quad per living particle and
 * sends them all in a single call.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework
{
    /// <summary>
    /// Base of the particle effects. A subclass sets its look in InitializeSettings; emitters add
    /// particles. Each particle moves with its velocity, which slows toward EndVelocity times its
    /// start over the lifetime, is pulled by Gravity, grows from its start to its end size, fades
    /// from StartColor to EndColor and dies after LifeTime. Drawn as camera-facing quads.
    /// </summary>
    public abstract class ParticleSystem
    {
        #region Settings
        public string TexturePath;
        /// <summary>
        /// Only read by the constructor to size the particle array, and by AddParticle as the cap.
        /// </summary>
        public int MaxParticles = 100;
        public TimeSpan LifeTime = TimeSpan.FromSeconds(1);
        public float MinHorizontalVelocity = 0;
        public float MaxHorizontalVelocity = 0;
        public float MinVerticalVelocity = 0;
        public float MaxVerticalVelocity = 0;
        public Vector3 Gravity = Vector3.Zero;
        /// <summary>
        /// Velocity at the end of the life as a factor of the start velocity.
        /// </summary>
        public float EndVelocity = 1;
        public Color MinColor = Color.White;
        public Color MaxColor = Color.White;
        public Color StartColor = Color.White;
        public Color EndColor = new Color(255, 255, 255, 0);
        public float MinRotateSpeed = 0;
        public float MaxRotateSpeed = 0;
        public float MinStartSize = 1;
        public float MaxStartSize = 1;
        public float MinEndSize = 1;
        public float MaxEndSize = 1;
        public Blend SourceBlend = Blend.SourceAlpha;
        public Blend DestinationBlend = Blend.InverseSourceAlpha;
        /// <summary>
        /// Scales every size; callers change it while particles live.
        /// </summary>
        public float BaseScale = 1;
        #endregion

        private Particle[] _particles;
        private int _count;
        private float _currentTime;
        private Texture2D _texture;
        private BasicEffect _effect;
        private BlendState _blendState;
        private static Random _random = new Random();

        protected ParticleSystem()
        {
            // Runs before the array is allocated, so a subclass's MaxParticles decides the array
            // size. The subclass constructor body has not run yet at this point.
            InitializeSettings();
            _particles = new Particle[MaxParticles];
            ParticleSystemManager.GetInstance().Add(this);
        }

        protected abstract void InitializeSettings();

        public void LoadContent()
        {
            _texture = XnInSightGame.GetInstance().Content.Load<Texture2D>(TexturePath);
            _effect = new BasicEffect(XnInSightGame.GetInstance().GraphicsDevice);
            _effect.TextureEnabled = true;
            _effect.VertexColorEnabled = true;
            _effect.LightingEnabled = false;
            _blendState = new BlendState();
            // The blend state is built once here, so SourceBlend and DestinationBlend changes
            // after LoadContent have no effect.
            _blendState.ColorSourceBlend = _blendState.AlphaSourceBlend = SourceBlend;
            _blendState.ColorDestinationBlend = _blendState.AlphaDestinationBlend = DestinationBlend;
        }

        /// <summary>
        /// Adds a particle unless MaxParticles are alive. Its velocity is the given one plus a
        /// random horizontal and vertical part; Random keeps its random size, rotation and colour.
        /// </summary>
        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            // When full, new particles are dropped rather than replacing old ones.
            if (_count >= MaxParticles)
                return;

            // A random direction around the Y axis spreads the horizontal speed: speed 10 at angle
            // 0 adds 10 to X and nothing to Z.
            double angle = _random.NextDouble() * MathHelper.TwoPi;
            float horizontal = MathHelper.Lerp(MinHorizontalVelocity, MaxHorizontalVelocity, (float)_random.NextDouble());
            velocity.X += horizontal * (float)Math.Cos(angle);
            velocity.Z += horizontal * (float)Math.Sin(angle);
            velocity.Y += MathHelper.Lerp(MinVerticalVelocity, MaxVerticalVelocity, (float)_random.NextDouble());

            _particles[_count].Position = position;
            _particles[_count].Velocity = velocity;
            // ToVector4 turns the four bytes into 0 to 1. X picks the start size, Y the end size,
            // Z the tint, and W the rotation speed.
            _particles[_count].Random = new Color((byte)_random.Next(256), (byte)_random.Next(256), (byte)_random.Next(256), (byte)_random.Next(256));
            // Age is measured from this stamp against _currentTime, which only grows.
            _particles[_count].Time = _currentTime;
            _count++;
        }

        /// <summary>
        /// Ages the particles; dead ones are dropped.
        /// </summary>
        public void Update(float dt)
        {
            _currentTime += dt;
            int alive = 0;
            for (int i = 0; i < _count; i++)
            {
                // Compacts in place and keeps the order: with 5 particles where the second and
                // fourth have expired, the survivors move to slots 0 to 2 and the count becomes 3.
                if (_currentTime - _particles[i].Time < (float)LifeTime.TotalSeconds)
                    _particles[alive++] = _particles[i];
            }
            _count = alive;
        }

        /// <summary>
        /// Where the particle is now: start position plus the integral of its slowing velocity,
        /// plus half gravity times age squared.
        /// </summary>
        public Vector3 GetPosition(int index)
        {
            float age = _currentTime - _particles[index].Time;
            float normalizedAge = age / (float)LifeTime.TotalSeconds;
            // The average of a speed falling linearly from 1 to EndVelocity over the life. With
            // EndVelocity 0.5 at full age this gives 1 - 0.5 / 2 = 0.75 of the start velocity
            // times age.
            float velocityFactor = 1 + (EndVelocity - 1) * normalizedAge / 2;
            return _particles[index].Position + _particles[index].Velocity * age * velocityFactor + 0.5f * Gravity * age * age;
        }

        public float GetSize(int index)
        {
            Vector4 random = _particles[index].Random.ToVector4();
            float normalizedAge = (_currentTime - _particles[index].Time) / (float)LifeTime.TotalSeconds;
            float startSize = MathHelper.Lerp(MinStartSize, MaxStartSize, random.X);
            float endSize = MathHelper.Lerp(MinEndSize, MaxEndSize, random.Y);
            // BaseScale is applied on every read, so changing it resizes particles that are
            // already alive.
            return MathHelper.Lerp(startSize, endSize, normalizedAge) * BaseScale;
        }

        public Color GetColor(int index)
        {
            Vector4 random = _particles[index].Random.ToVector4();
            float normalizedAge = (_currentTime - _particles[index].Time) / (float)LifeTime.TotalSeconds;
            Vector4 tint = Vector4.Lerp(MinColor.ToVector4(), MaxColor.ToVector4(), random.Z);
            // The per-particle tint and the start-to-end fade are multiplied component by
            // component, so EndColor alpha 0 fades any tint out.
            return new Color(tint * Vector4.Lerp(StartColor.ToVector4(), EndColor.ToVector4(), normalizedAge));
        }

        public void Draw(AbstractCamera camera)
        {
            if (_count == 0)
                return;

            GraphicsDevice device = XnInSightGame.GetInstance().GraphicsDevice;
            // The inverse view matrix gives the camera's right and up vectors in world space,
            // which keeps every quad facing the camera.
            Matrix invView = Matrix.Invert(camera.ViewMatrix);
            VertexPositionColorTexture[] vertices = new VertexPositionColorTexture[_count * 4];
            short[] indices = new short[_count * 6];
            for (int i = 0; i < _count; i++)
            {
                Vector4 random = _particles[i].Random.ToVector4();
                // The angle grows linearly with age, at a speed chosen per particle between
                // MinRotateSpeed and MaxRotateSpeed.
                float rotation = MathHelper.Lerp(MinRotateSpeed, MaxRotateSpeed, random.W) * (_currentTime - _particles[i].Time);
                float half = GetSize(i) / 2;
                // Rotates both half-size axes by the same angle, so the quad turns in the screen
                // plane.
                Vector3 right = (invView.Right * (float)Math.Cos(rotation) + invView.Up * (float)Math.Sin(rotation)) * half;
                Vector3 up = (invView.Up * (float)Math.Cos(rotation) - invView.Right * (float)Math.Sin(rotation)) * half;
                Vector3 position = GetPosition(i);
                Color color = GetColor(i);
                vertices[i * 4] = new VertexPositionColorTexture(position - right + up, color, new Vector2(0, 0));
                vertices[i * 4 + 1] = new VertexPositionColorTexture(position + right + up, color, new Vector2(1, 0));
                vertices[i * 4 + 2] = new VertexPositionColorTexture(position + right - up, color, new Vector2(1, 1));
                vertices[i * 4 + 3] = new VertexPositionColorTexture(position - right - up, color, new Vector2(0, 1));
                // Two triangles per quad, 0-1-2 and 2-3-0. Vertex numbers are 16-bit, so they stay
                // valid up to 8192 particles.
                indices[i * 6] = (short)(i * 4);
                indices[i * 6 + 1] = (short)(i * 4 + 1);
                indices[i * 6 + 2] = (short)(i * 4 + 2);
                indices[i * 6 + 3] = (short)(i * 4 + 2);
                indices[i * 6 + 4] = (short)(i * 4 + 3);
                indices[i * 6 + 5] = (short)(i * 4);
            }

            // Blend, depth and rasterizer state are saved here and restored after the draw call,
            // so the drawing that follows is unaffected.
            BlendState oldBlend = device.BlendState;
            DepthStencilState oldDepth = device.DepthStencilState;
            RasterizerState oldRasterizer = device.RasterizerState;
            device.BlendState = _blendState;
            // Particles are hidden by scene geometry but write no depth, so overlapping quads do
            // not cut each other.
            device.DepthStencilState = DepthStencilState.DepthRead;
            // Both windings are drawn, so a quad shows whichever way its rotation turns it.
            device.RasterizerState = RasterizerState.CullNone;
            _effect.World = Matrix.Identity;
            _effect.View = camera.ViewMatrix;
            _effect.Projection = camera.ProjectionMatrix;
            _effect.Texture = _texture;
            _effect.CurrentTechnique.Passes[0].Apply();
            device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, vertices.Length, indices, 0, _count * 2);
            device.BlendState = oldBlend;
            device.DepthStencilState = oldDepth;
            device.RasterizerState = oldRasterizer;
        }

        /// <summary>
        /// Drops every particle.
        /// </summary>
        public void Clear()
        {
            // Only the count is reset; the clock keeps running.
            _count = 0;
        }

        public int ParticleCount
        {
            get { return _count; }
        }
    }
}
