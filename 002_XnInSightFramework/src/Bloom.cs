using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework {
    /// <summary>
    /// This postprocessing effect adds an glow (bright things glow) to the image
    /// </summary>
    public class Bloom : Posteffect {
        /// <summary>
        /// Pixels brighter than this feed the glow; the value is also mirrored into the shader
        /// parameter of the same name.
        /// </summary>
        private float threshold;
        private RenderTarget2D tempRendertarget;
        private GaussianBlur _GaussianBlur;

        /// <summary>
        /// Initializes a Bloom instance with full screen size
        /// </summary>
        public Bloom() : base( "ShaderFiles\\Bloom", true ){
            _GaussianBlur = new GaussianBlur();
            _EffectedArea = XnInSightGame.GetInstance().FullWindowViewport;
            Init();
        }

        /// <summary>
        /// Initializes a Bloom instance
        /// </summary>
        /// <param name="EffectedArea">The resolution to calculate the ResultTexture for</param>
        public Bloom(Viewport EffectedArea) : base("ShaderFiles\\Bloom", true){
            _GaussianBlur = new GaussianBlur(EffectedArea);
            _EffectedArea = EffectedArea;
            Init();
        }

        /// <summary>
        /// Sets the defaults: threshold 0.25, blur at half size, eight blur samples.
        /// </summary>
        private void Init(){
            GraphicsDevice device = XnInSightGame.GetInstance().GraphicsDevice;
            tempRendertarget = new RenderTarget2D(XnInSightGame.GetInstance().GraphicsDevice, device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight, false, device.PresentationParameters.BackBufferFormat, DepthFormat.None);
            // The bright-pass target follows the back buffer size, so it is recreated on every
            // window resize.
            XnInSightGame.GetInstance().OnWindowResize += (s, e) =>
            {
                tempRendertarget.Dispose();
                tempRendertarget = new RenderTarget2D(XnInSightGame.GetInstance().GraphicsDevice, device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight, false, device.PresentationParameters.BackBufferFormat, DepthFormat.None);
            };
            Threshold = 0.25f;
            _GaussianBlur.BlurTargetSize = 0.5f;
            _GaussianBlur.BlurSamples = GaussianBlur.Samples.eight;
        }

        /// <summary>
        /// The brightness threshold.
        /// Pixels that are rendered with brightener colours than this threshold will contribute to the glow.
        /// </summary>
        public float Threshold
        {
            get { return threshold; }
            // The shader parameter is updated at once, so the effect file must declare a
            // "Threshold" parameter.
            set { threshold = value; Parameters["Threshold"].SetValue(threshold); }
        }

        /// <summary>
        /// Calculate the Result by blooming the input
        /// </summary>
        public override void CalculatePosteffectResult()
        {
            GraphicsDevice gd = XnInSightGame.GetInstance().GraphicsDevice;
            // Remembered so that each pass can rebind the previous target afterwards.
            RenderTargetBinding[] lastRT = gd.GetRenderTargets();

            // Pass one writes only the brightest pixels of input slot 0, which must be set before
            // calling.
            gd.SetRenderTarget(tempRendertarget);
            gd.Clear(Color.Black);
            Parameters["InputTexture"].SetValue(_InputTextures[0]);
            XnGraphicsHelper.DrawSnippetToFullScreenQuad(_EffectedArea, _InputTextures[0].Width, _InputTextures[0].Height, this, this.CurrentTechnique.Passes["ExtractBrightest"]);

            // The target is unbound before the blur reads it, because a bound render target
            // cannot be read.
            gd.SetRenderTargets(lastRT);

            _GaussianBlur.SetInputTexture(0, tempRendertarget);
            _GaussianBlur.CalculatePosteffectResult();

            // Pass two combines the blurred bright pixels with the original input into _Output.
            gd.SetRenderTarget(_Output);
            gd.Clear(Color.Black);
            Parameters["InputTexture"].SetValue(_GaussianBlur.ResultTexture);
            Parameters["OriginalTexture"].SetValue(_InputTextures[0]);
            XnGraphicsHelper.DrawSnippetToFullScreenQuad(_EffectedArea, _InputTextures[0].Width, _InputTextures[0].Height, this, this.CurrentTechnique.Passes["Combine"]);

            gd.SetRenderTargets(lastRT);
            // ResultTexture changes only here, so it is stale until this method has run.
            _ResultTexture = _Output;
            
        }
    }
}
