/*
 * Base for full-screen effects: wraps a loaded Effect and owns an output render target and a
 * result texture sized to the back buffer. A subclass fills up to five input textures, overrides
 * CalculatePosteffectResult to render into the output and set the result, and DrawPosteffectResult
 * then draws that result into the effected area with the renderer's simple screen effect. On
 * window resize the effected area is scaled by the ratio of new to old back-buffer size and both
 * textures are recreated.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework {
    public class Posteffect : Effect {

        protected bool _Activated;

        protected Viewport _EffectedArea;

        protected Texture2D _ResultTexture;

        protected RenderTarget2D _Output;

        protected bool _needDepthMap;

        /// <summary>
        /// Five slots; SetInputTexture with a number outside 0–4 throws IndexOutOfRangeException.
        /// </summary>
        protected Texture2D[] _InputTextures = new Texture2D[5];

        /// <summary>
        /// The back-buffer size the affected area is laid out for; a resize scales the area from it.
        /// </summary>
        private Point _BackBufferSize;


        protected Posteffect(string effect)
            : base(XnInSightGame.GetInstance().Content.Load<Effect>(effect)) {

            Init();
        }


        /// <summary>
        /// With embedded resources only the name after the last backslash is used:
        /// "ShaderFiles\\GaussianBlur" loads "GaussianBlur". A name without a backslash is used
        /// whole, since LastIndexOf gives -1 and the start becomes 0.
        /// </summary>
        protected internal Posteffect(string effect, bool UseEbeddedRessources)
            : base(UseEbeddedRessources ? XnInSightGame.GetInstance().EmbeddedContent.Load<Effect>(effect.Substring(effect.LastIndexOf('\\') + 1, effect.Length - (effect.LastIndexOf('\\') + 1))) : XnInSightGame.GetInstance().Content.Load<Effect>(effect)) {

            Init();
        }


        private void Init() {
            _Activated = true;
            GraphicsDevice device = XnInSightGame.GetInstance().GraphicsDevice;
            _Output = new RenderTarget2D(device, device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight, false, device.PresentationParameters.BackBufferFormat, DepthFormat.None);
            _ResultTexture = new Texture2D(device, device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight);
            // Recorded so the first resize has an old size to scale from.
            _BackBufferSize = new Point(device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight);

            // Registered for every instance and run on each resize.
            XnInSightGame.GetInstance().OnWindowResize += (s, e) => {
                OnWindowResize();
            };
        }


        public virtual void CalculatePosteffectResult() {
        }


        public void SetInputTexture(int Number, Texture2D Texture) {
            _InputTextures[Number] = Texture;
        }


        public void SetViewport(Viewport newViewport) {
            _EffectedArea = newViewport;
            _Output.Dispose();
            _ResultTexture.Dispose();
            // Unlike Init and OnWindowResize, this sizes both textures to the viewport rather than
            // to the back buffer.
            _Output = new RenderTarget2D(XnInSightGame.GetInstance().GraphicsDevice, newViewport.Width, newViewport.Height, false, XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferFormat, DepthFormat.None);
            _ResultTexture = new Texture2D(XnInSightGame.GetInstance().GraphicsDevice, newViewport.Width, newViewport.Height);
        }

        public void DrawPosteffectResult() {
            ForwardRenderer.GetInstance().SimpleSceenDraw.Parameters["InputTexture"].SetValue(_ResultTexture);

            // The result is drawn at the effected area's pixel position and size.
            XnGraphicsHelper.DrawScreenCoordQuad(_EffectedArea.X, _EffectedArea.Y, _EffectedArea.Width, _EffectedArea.Height, ForwardRenderer.GetInstance().SimpleSceenDraw, false);
        }
        protected virtual void OnWindowResize() {

            GraphicsDevice device = XnInSightGame.GetInstance().GraphicsDevice;

            // The old back-buffer size has to be read before it is replaced below, or the ratio
            // would always be 1. _Output is not used, as SetViewport sizes it to the viewport.
            float targetWidth = _BackBufferSize.X;
            float targetHeight = _BackBufferSize.Y;

            float newTargetWidth = GraphicsDevice.PresentationParameters.BackBufferWidth;
            float newTargetHeight = GraphicsDevice.PresentationParameters.BackBufferHeight;

            // Each edge is scaled proportionally: a 1280-wide back buffer resized to 1920 turns
            // X=640 and Width=640 into 960 and 960. The cast to int truncates.
            _EffectedArea.X = (int)(_EffectedArea.X / targetWidth * newTargetWidth);
            _EffectedArea.Y = (int)(_EffectedArea.Y / targetHeight * newTargetHeight);
            _EffectedArea.Width = (int)(_EffectedArea.Width / targetWidth * newTargetWidth);
            _EffectedArea.Height = (int)(_EffectedArea.Height / targetHeight * newTargetHeight);

            _Output.Dispose();
            _ResultTexture.Dispose();
            // Recreated at the full back-buffer size, whatever size SetViewport gave them before.
            _Output = new RenderTarget2D(device, device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight, false, device.PresentationParameters.BackBufferFormat, DepthFormat.None);
            _ResultTexture = new Texture2D(device, device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight);
            // Stored last, so the next resize scales from this size.
            _BackBufferSize = new Point(device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight);
        }

        public RenderTarget2D EffectOutput {
            get { return _Output; }
        }

        public bool Enabled {
            get { return _Activated; }
            set { _Activated = value; }
        }

        public bool NeedDepthMap {
            get { return _needDepthMap; }
        }

        public Texture2D ResultTexture {
            get { return _ResultTexture; }
        }

        /// <summary>
        /// The target resolution the ResultTexture is big
        /// </summary>
        public Viewport EffectedArea { get { return _EffectedArea; } set { _EffectedArea = value; } }
        /// <summary>
        /// The inputTexture that will be blurred
        /// </summary>
        public Texture2D[] InputTextures { get { return _InputTextures; } set { _InputTextures = value; } }
    }
}
