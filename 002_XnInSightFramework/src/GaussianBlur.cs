/*
 * Separable Gaussian blur that renders a horizontal pass into a reduced-size intermediate target
 * and a vertical pass from it into the effect's output. Kernel weights are binomial coefficients
 * normalized to sum to one, and offsets are measured in texels of the intermediate target, so both
 * are recomputed whenever the sample count or the target scale changes. Both constructors load the
 * effect from embedded content and register for window resizes, where reassigning BlurTargetSize
 * rebuilds the target and the kernel.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework {

    public class GaussianBlur : Posteffect {

        public enum Samples {
            four = 4,
            eight = 8
        }

        private Samples samples;

        private Vector2 sampleWidth;
        /// <summary>
        /// Fraction of the back-buffer size used for the intermediate target; Init sets 0.5.
        /// </summary>
        private float targetSize;

        private RenderTarget2D tempRendertarget;

        public GaussianBlur()
            : base("ShaderFiles\\GaussianBlur", true) {

            _EffectedArea = XnInSightGame.GetInstance().FullWindowViewport;

            Init();
            XnInSightGame.GetInstance().OnWindowResize += (s, e) => {
                BlurTargetSize = BlurTargetSize;
            };
        }


        public GaussianBlur(Viewport EffectedArea)
            : base("ShaderFiles\\GaussianBlur", true) {

            _EffectedArea = EffectedArea;

            Init();
            XnInSightGame.GetInstance().OnWindowResize += (s, e) => {
                BlurTargetSize = BlurTargetSize;
            };
        }

        private void Init() {
            GraphicsDevice device = XnInSightGame.GetInstance().GraphicsDevice;
            targetSize = .5f;
            // At the default 0.5 a 1280×720 back buffer gives a 640×360 target, so one texel step
            // is (1/640, 1/360).
            tempRendertarget = new RenderTarget2D(XnInSightGame.GetInstance().GraphicsDevice, (int)(device.PresentationParameters.BackBufferWidth * targetSize), (int)(device.PresentationParameters.BackBufferHeight * targetSize), false, device.PresentationParameters.BackBufferFormat, DepthFormat.None);

            XnInSightGame.GetInstance().OnWindowResize += (s, e) => {
                tempRendertarget.Dispose();
                tempRendertarget = new RenderTarget2D(XnInSightGame.GetInstance().GraphicsDevice, (int)(device.PresentationParameters.BackBufferWidth * targetSize), (int)(device.PresentationParameters.BackBufferHeight * targetSize), false, device.PresentationParameters.BackBufferFormat, DepthFormat.None);
            };

            sampleWidth = new Vector2(1.0f / tempRendertarget.Width, 1.0f / tempRendertarget.Height);

            // Setting BlurSamples selects the technique and fills the kernel parameters, so the
            // effect is usable once Init returns.
            BlurSamples = Samples.four;
        }


        public override void CalculatePosteffectResult() {

            GraphicsDevice device = XnInSightGame.GetInstance().GraphicsDevice;
            // The caller's render targets are saved here and restored after both passes.
            RenderTargetBinding[] oldRendertarget = device.GetRenderTargets();

            device.SetRenderTarget(tempRendertarget);
            device.Clear(Color.Black);
            Parameters["InputTexture"].SetValue(_InputTextures[0]);
            // Both passes draw the effected area with the input texture's size; the second pass
            // reads the reduced horizontal result instead of the input.
            XnGraphicsHelper.DrawSnippetToFullScreenQuad(_EffectedArea, _InputTextures[0].Width, _InputTextures[0].Height,
                this, CurrentTechnique.Passes["GaussBlurHorizontal"]);

            device.SetRenderTarget(_Output);
            device.Clear(Color.Black);
            Parameters["InputTexture"].SetValue(tempRendertarget);
            XnGraphicsHelper.DrawSnippetToFullScreenQuad(_EffectedArea, _InputTextures[0].Width, _InputTextures[0].Height,
                this, CurrentTechnique.Passes["GaussBlurVertical"]);

            device.SetRenderTargets(oldRendertarget);

            _ResultTexture = _Output;
        }

        protected void recalculateGaussParameters() {

            sampleWidth = new Vector2(1.0f / tempRendertarget.Width, 1.0f / tempRendertarget.Height);

            Vector2[] okayOffsets = new Vector2[17];
            float[] okayWeights = new float[17];

            int sample = (int)samples;
            int samplecount = 2 * sample;
            float accumWeights = 0;
            for (int s = 0; s <= (int)samples; s++) {
                // Offsets step two texels from 1.5: for s=0..4 the factors are -0.5, 1.5, 3.5, 5.5
                // and 7.5 times sampleWidth. Entries past the sample count stay zero.
                okayOffsets[s] = (((s - 1) * 2.0f) + 1.5f) * sampleWidth;

                // For four samples the weights are C(8,4) down to C(8,0): 70, 56, 28, 8, 1.
                okayWeights[s] = binkoef(samplecount, sample - s);

                accumWeights += okayWeights[s];

                // Every weight but the centre one is added twice, so for four samples the sum is
                // 70 + 2·(56+28+8+1) = 256 and the centre weight becomes 70/256 ≈ 0.273.
                if (s != 0) {
                    accumWeights += okayWeights[s];
                }
            }
            for (int s = 0; s <= (int)samples; s++) {
                okayWeights[s] /= accumWeights;
            }

            Parameters["SampleOffsets"].SetValue(okayOffsets);
            Parameters["SampleWeights"].SetValue(okayWeights);
        }

        private int binkoef(int n, int k) {
            // Using the larger of k and n−k keeps the numerator product short; for n=16, k=8 it is
            // 9·10·…·16 = 518918400, which fits in an int.
            if (2 * k < n)
                k = n - k;
            int up = 1;
            int down = 1;
            for (int i = k + 1; i <= n; i++)
                up *= i;
            for (int i = 1; i <= n - k; i++)
                down *= i;

            // The numerator is n!/k! and the denominator (n−k)!, so the quotient is the binomial
            // coefficient.
            return up / down;
        }

        public Samples BlurSamples {
            get { return samples; }
            set {
                samples = value;
                if (samples == Samples.four) {
                    CurrentTechnique = Techniques["Technique4Samples"];
                } else if (samples == Samples.eight) {
                    CurrentTechnique = Techniques["Technique8Samples"];
                }

                recalculateGaussParameters();
            }
        }

        public float BlurTargetSize {
            get { return targetSize; }
            set {
                targetSize = value;
                GraphicsDevice device = XnInSightGame.GetInstance().GraphicsDevice;
                tempRendertarget.Dispose();
                tempRendertarget = new RenderTarget2D(XnInSightGame.GetInstance().GraphicsDevice, (int)(device.PresentationParameters.BackBufferWidth * targetSize), (int)(device.PresentationParameters.BackBufferHeight * targetSize), false, device.PresentationParameters.BackBufferFormat, DepthFormat.None);
                recalculateGaussParameters();
            }
        }
    }
}
