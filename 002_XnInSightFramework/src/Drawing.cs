using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace XnInSightFramework
{
    /// <summary>
    /// A single-pass shader that draws parts with the material colors and the sample texture,
    /// without blending.
    /// </summary>
    public class Drawing : Shader
    {
        private float _ScaleSampleValue = 1.0f;
        #region Constructor
        public Drawing()
            : base(true)
        {
            Effect loadEffect = XnInSightGame.GetInstance().EmbeddedContent.Load<Effect>("Drawing");
            // Cloned so this instance's parameter values are not shared through the content
            // manager's cached effect.
            _effect = loadEffect.Clone();

            // The SampleMap setter writes straight into the effect, so this must follow the
            // assignment of _effect.
            SampleMap = XnInSightGame.GetInstance().EmbeddedContent.Load<Texture2D>("DrawingSampleTexture");

            // Keeps the effect value in step with the field's default of 1.0.
            _effect.Parameters["ScaleSampleValue"].SetValue(_ScaleSampleValue);

            _effect.Parameters["matWorld"].SetValue(Matrix.Identity);
            _effect.Parameters["matInvWorld"].SetValue(Matrix.Identity);

            _effect.Parameters["matView"].SetValue(Matrix.Identity);
            _effect.Parameters["matProjection"].SetValue(Matrix.Identity);

            _effect.Parameters["cameraPosition"].SetValue(new Vector3(0, 0, 0));

            _effect.Parameters["materialAmbient"].SetValue(new Vector4(1, 1, 1, 1));
            _effect.Parameters["materialDiffuse"].SetValue(new Vector4(1, 1, 1, 1));
            _effect.Parameters["materialSpecular"].SetValue(new Vector4(1, 1, 1, 1));
            _effect.Parameters["materialShiny"].SetValue(1.0f);

            _effect.CurrentTechnique = _effect.Techniques[0];
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets the effect to the color rendering mode. This method also sets the correct
        /// graphics device render states.
        /// Use this method every frame before using any DrawModelMeshPart functions.
        /// Call this method before the Begin of the Color render Targe and after the binding of the
        /// Color render Targe.
        /// </summary>
        public override void BeginColorPass()
        {
            device = XnInSightGame.GetInstance().GraphicsDevice;

            // Opaque drawing, unlike the additive Phong shader, so parts simply overwrite what is
            // behind them.
            device.BlendState = BlendState.Opaque;

            device.DepthStencilState = PhongShader.DepthLessEqual;

        }

        /// <summary>
        /// Ends the color rendering pass. Call this method after every frame after using
        /// DrawModelMeshPart functions.
        /// Call this method before and the Color Render Target.
        /// </summary>
        public override void EndColorPass()
        {
        }

        /// <summary>
        /// Draws a model mesh part the the color rendering pass.
        /// </summary>
        /// <param name="mesh">The model mesh to draw.</param>
        /// <param name="part">The mesh part to draw.</param>
        public override void DrawModelMeshPartColorPass(ModelMesh mesh, ModelMeshPart part, Vector3 modelPositon, float optionalModelRadius)
        {

            _effect.CurrentTechnique.Passes[0].Apply();

            DrawHelper(mesh, part);

        }
        #endregion
        /// <summary>
        /// Only the four color values are set; textures stay as they are. A null material falls
        /// back to the first standard material.
        /// </summary>
        public override void SetMaterialToUse(Material value)
        {
            if (value == null)
            {
                value = Material.StandardMaterials[0];
            }

            _effect.Parameters["materialAmbient"].SetValue(value.AmbientColor);
            _effect.Parameters["materialDiffuse"].SetValue(value.DiffuseColor);
            _effect.Parameters["materialSpecular"].SetValue(value.SpecularColor);
            _effect.Parameters["materialShiny"].SetValue(value.Shiny);

        }

        #region Parameter Accessor
        /// <summary>
        /// Write-only: the value is held only by the effect.
        /// </summary>
        public Texture2D SampleMap
        {
            set { _effect.Parameters["SampleMap"].SetValue(value); }
        }

        public float ScaleSampleValue
        {
            get { return _ScaleSampleValue; }
            set { _ScaleSampleValue = value; _effect.Parameters["ScaleSampleValue"].SetValue(_ScaleSampleValue); }
        }
        #endregion
    }
}
