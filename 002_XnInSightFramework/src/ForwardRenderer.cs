using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace XnInSightFramework
{
    /// <summary>
    /// Singleton that draws the scene twice per frame. Scene code calls Beginn,
    /// DrawModelMeshPartColorPass and End, and those route to the shader according to
    /// CurrentRenderPass.
    /// </summary>
    public class ForwardRenderer
    {

        protected List<Posteffect> _availablePosteffects;

        protected RenderTarget2D _Color;
        protected RenderTarget2D _Depth;

        protected bool _renderDepthMap;

        #region Fields
        public enum Pass
        {
            CamDepth,
            Color
        }

        private Pass _currentPass = Pass.CamDepth;

        public bool test = false;
        protected Effect _drawScreenQuad;

        protected Shader _ShaderToUse;

        public event EventHandler AfterSceneRendering;

        

        #region Singletonimplementierung
        /// <summary>
        /// Referenz auf das einzige vorhande FwdRdr Objekt
        /// </summary>
        private static ForwardRenderer Instance;
        #endregion

        private BlackWhite bw;
        

        #endregion

        #region Properties
        protected bool _NeedMaterial = true;

        /// <summary>
        /// Gibt Auskunft, ob der zur Zeit eingestellte Shader eine Material-Anwendung erfordert.
        /// Bsp.: Der Depthbuffer-Shader benötig keinen Normaleten, Tangenten oder Texturkoordinaten
        /// </summary>
        public bool ShaderNeedsMaterial
        {
            get { return _NeedMaterial; }
        }

        public Shader Shader
        {
            get { return _ShaderToUse; }
            set { _ShaderToUse = value; }
        }

        public Pass CurrentRenderPass
        {
            get { return _currentPass; }
        }

        public bool RenderDepthMap
        {
            get { return _renderDepthMap; }
            set { _renderDepthMap = value; }
        }

        /// <summary>
        /// Linear n/f-skalierte Depthmap der Szene
        /// </summary>
        public Texture2D DepthMap
        {
            get { return _Depth; }
        }

        /// <summary>
        /// Lighting-Bild, ohne Posteffects
        /// </summary>
        public Texture2D ColorMap
        {
            get { return _Color; }
        }

        public Effect SimpleSceenDraw
        {
            get
            {
                return _drawScreenQuad;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Rückgabe der FwdRdr-Instanz
        /// </summary>
        public static ForwardRenderer GetInstance()
        {
            // The first call creates and initializes the instance. Initialize reads the game's
            // graphics device and embedded content, so those must exist before this is first
            // called.
            if (Instance == null)
            {
                Instance = new ForwardRenderer();
                Instance.Initialize();
            }

            return Instance;
        }

        /// <summary>
        /// Standard-Konstruktor -> Singleton
        /// </summary>
        private ForwardRenderer() { }

        /// <summary>
        /// Zeichnet alle Objekte mittels Forward Rendering
        /// /!/ Derzeit werden keine Posteffects angewendet
        /// </summary>
        public void Render(GameTime gameTime)
        {
            GraphicsDevice device = XnInSightGame.GetInstance().GraphicsDevice;
            device.Viewport = XnInSightGame.GetInstance().FullWindowViewport;

            device.SetRenderTarget(null);
            device.Clear(Color.Black);

            // This is set on every frame, so the depth pass always runs whatever RenderDepthMap
            // was set to.
            _renderDepthMap = true;

            if (_renderDepthMap)
            {
                /////////////////////////////////////////////////////////////////////
                /// Render Scene -> CamDepth
                _currentPass = Pass.CamDepth;
                device.SetRenderTarget(_Depth);
                device.Clear(Color.Black);
                // DrawScene reaches Beginn, DrawModelMeshPartColorPass and End, which read the
                // current pass. The pass must therefore be set before the scene is drawn.
                XnInSightGame.GetInstance().DrawScene(gameTime);
                // The viewport is reset because the targets are sized to the full back buffer.
                device.Viewport = XnInSightGame.GetInstance().FullWindowViewport;
            }

            /////////////////////////////////////////////////////////////////////
            /// Render Scene -> Color
            _currentPass = Pass.Color;
            device.SetRenderTarget(_Color);
            device.Clear(Color.Black);
            // This is the same scene, now drawn with the shaders' colour pass.
            XnInSightGame.GetInstance().DrawScene(gameTime);
            device.SetRenderTarget(null);
            device.Viewport = XnInSightGame.GetInstance().FullWindowViewport;
            // After this clear, the visible image comes only from the AfterSceneRendering handler
            // or the default screen quad below.
            device.Clear(Color.Black);

            // Subscribing replaces the default output completely, so a handler must draw ColorMap
            // itself. The handler receives null event args.
            if (AfterSceneRendering != null)
            {
                AfterSceneRendering(this, null);
            }
            else
            {
                // By default the unprocessed colour image is copied to the screen with the
                // DrawScreenQuad effect.
                _drawScreenQuad.Parameters["InputTexture"].SetValue(_Color);
                XnGraphicsHelper.DrawFullScreenQuad(_drawScreenQuad);
            }


            /////////////////////////////////////////////////////////////////////
            /// Draw HUD
            device.Viewport = XnInSightGame.GetInstance().FullWindowViewport;
            // The HUD is drawn last, over the final image, so it is contained in neither ColorMap
            // nor DepthMap.
            XnInSightGame.GetInstance().DrawHUD(gameTime);
        }

        /// <summary>
        /// Shader has no default value here, so it must be assigned before the first Render.
        /// </summary>
        public void Beginn()
        {
            switch(_currentPass)
            {
                case ForwardRenderer.Pass.CamDepth:
                    _ShaderToUse.BeginnDepthPass();
                    break;
                case ForwardRenderer.Pass.Color:
                    _ShaderToUse.BeginColorPass();
                    break;
            }
        }

        /// <summary>
        /// This dispatches on the current pass whatever its name says. In the depth pass,
        /// modelPosition and optionalModelRadius are ignored.
        /// </summary>
        public void DrawModelMeshPartColorPass(ModelMesh mesh, ModelMeshPart part, Vector3 modelPosition, float optionalModelRadius)
        {
            switch(_currentPass)
            {
                case ForwardRenderer.Pass.CamDepth:
                    _ShaderToUse.DrawModelMeshPartDepthPass(mesh, part);
                    break;
                case ForwardRenderer.Pass.Color:
                    _ShaderToUse.DrawModelMeshPartColorPass(mesh, part, modelPosition, optionalModelRadius);
                    break;
            }
        }

        public void End()
        {
            switch(_currentPass)
            {
                case ForwardRenderer.Pass.CamDepth:
                    _ShaderToUse.EndDepthPass();
                    break;
                case ForwardRenderer.Pass.Color:
                    _ShaderToUse.EndColorPass();
                    break;
            }
        }

        private void Initialize()
        {
            GraphicsDevice device = XnInSightGame.GetInstance().GraphicsDevice;

            _drawScreenQuad = XnInSightGame.GetInstance().EmbeddedContent.Load<Effect>("DrawScreenQuad");

            //Bug: Renders in windowed mode. Change Viewport to fit full window, create textures, set viewport back (Shit works.)
            Viewport oldViewport = device.Viewport;
            // Both targets take the back buffer's size and format. The depth texture therefore
            // stores depth as ordinary colour data.
            device.Viewport = XnInSightGame.GetInstance().FullWindowViewport;
            _Color = new RenderTarget2D(device,
                device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight,
                false, device.PresentationParameters.BackBufferFormat, DepthFormat.Depth24);
            _Depth = new RenderTarget2D(device,
                device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight,
                false, device.PresentationParameters.BackBufferFormat, DepthFormat.Depth24);
            device.Viewport = oldViewport;

            //Bug: Renders in windowed mode. Handle this in size change of gameclass
            XnInSightGame.GetInstance().OnWindowResize += (s, e) =>
            {
                //Bug: Renders in windowed mode. Change Viewport to fit full window, create textures, set viewport back (Shit works.)
                Viewport oldViewport1 = device.Viewport;
                // The targets must match the back buffer, so both are recreated at the new
                // size whenever the window is resized.
                device.Viewport = XnInSightGame.GetInstance().FullWindowViewport;
                _Color.Dispose();
                _Depth.Dispose();
                _Color = new RenderTarget2D(device,
                device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight,
                false, device.PresentationParameters.BackBufferFormat, DepthFormat.Depth24);
                _Depth = new RenderTarget2D(device,
                    device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight,
                    false, device.PresentationParameters.BackBufferFormat, DepthFormat.Depth24);
                device.Viewport = oldViewport1;
            };
        }

        #endregion

    }
}
