/*
 * Keeps one BasicEffect, with lighting, texturing and vertex colours switched off, and draws
 * caller-supplied line lists through it. BeginColorPass copies World, DrawColor and the shared
 * camera matrices into the effect and applies its first pass, so DrawAABoundingBox calls must come
 * after it. EndColorPass does nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework
{
    /// <summary>
    /// Draws indexed line lists in one colour with the view and projection of the camera that last
    /// began (Shader's shared camera values).
    /// </summary>
    public class VectorLines
    {
        private static VectorLines Instance;

        private BasicEffect _effect;
        private Matrix _world = Matrix.Identity;
        private Vector4 _drawColor = Vector4.One;

        public static VectorLines getInstance()
        {
            if (Instance == null)
                Instance = new VectorLines();
            return Instance;
        }

        private VectorLines()
        {
            // Needs the game's graphics device, so the first getInstance call must come after the
            // XnInSightGame exists and its device has been created.
            _effect = new BasicEffect(XnInSightGame.GetInstance().GraphicsDevice);
            _effect.LightingEnabled = false;
            _effect.TextureEnabled = false;
            // With vertex colours off, the colour stored in each VertexPositionColor is ignored,
            // and DiffuseColor gives every line the same colour.
            _effect.VertexColorEnabled = false;
        }

        public void BeginColorPass()
        {
            _effect.World = _world;
            _effect.View = Shader.SharedViewMatrix;
            _effect.Projection = Shader.SharedProjectionMatrix;
            // DrawColor's xyz becomes the diffuse colour and its w the alpha; for example, (1, 0,
            // 0, 0.5) gives red with Alpha 0.5.
            _effect.DiffuseColor = new Vector3(_drawColor.X, _drawColor.Y, _drawColor.Z);
            _effect.Alpha = _drawColor.W;
            _effect.CurrentTechnique.Passes[0].Apply();
        }

        /// <summary>
        /// Each index pair is one line.
        /// </summary>
        public void DrawAABoundingBox(VertexPositionColor[] vertices, int[] indices, int lineCount)
        {
            // All vertices.Length vertices are offered, and lineCount lines read 2 × lineCount
            // indices from the start of indices; a box's 12 edges need lineCount 12 and 24
            // indices.
            XnInSightGame.GetInstance().GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.LineList, vertices, 0, vertices.Length, indices, 0, lineCount);
        }

        public void EndColorPass()
        {
        }

        /// <summary>
        /// World and DrawColor are read only in BeginColorPass, so a change takes effect at the
        /// next begin.
        /// </summary>
        public Matrix World
        {
            get { return _world; }
            set { _world = value; }
        }

        public Vector4 DrawColor
        {
            get { return _drawColor; }
            set { _drawColor = value; }
        }
    }
}
