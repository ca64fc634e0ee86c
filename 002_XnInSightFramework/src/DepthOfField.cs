using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework
{
    /// <summary>
    /// Keeps what lies at the focus distance sharp and blurs the rest of its viewport, by the
    /// renderer's depth map (0 at the near plane, 1 at the far plane).
    /// </summary>
    public class DepthOfField : Posteffect
    {
        private float _focus;
        private GaussianBlur _GaussianBlur;

        public DepthOfField(Viewport EffectedArea)
            : base("ShaderFiles\\DepthOfField", true)
        {
            _EffectedArea = EffectedArea;
            _GaussianBlur = new GaussianBlur();
            _GaussianBlur.BlurSamples = GaussianBlur.Samples.eight;
        }

        /// <summary>
        /// Blurs the whole input, then mixes sharp and blurred by each pixel's distance from the
        /// focus.
        /// </summary>
        public override void CalculatePosteffectResult()
        {
            GraphicsDevice device = XnInSightGame.GetInstance().GraphicsDevice;
            _GaussianBlur.SetInputTexture(0, _InputTextures[0]);
            _GaussianBlur.CalculatePosteffectResult();

            RenderTargetBinding[] lastRT = device.GetRenderTargets();
            device.SetRenderTarget(_Output);
            device.Clear(Color.Black);
            Parameters["InputTexture"].SetValue(_InputTextures[0]);
            Parameters["BlurredTexture"].SetValue(_GaussianBlur.ResultTexture);
            Parameters["DepthMap"].SetValue(ForwardRenderer.GetInstance().DepthMap);
            Parameters["Focus"].SetValue(_focus);
            XnGraphicsHelper.DrawSnippetToFullScreenQuad(_EffectedArea, _InputTextures[0].Width, _InputTextures[0].Height, this);
            device.SetRenderTargets(lastRT);
            _ResultTexture = _Output;
        }

        /// <summary>
        /// The sharp distance, relative from the near (0) to the far plane (1).
        /// </summary>
        public float Focus
        {
            get { return _focus; }
            set { _focus = value; }
        }
    }
}
