/*
 * Runs each frame. Update reads input first, then the control units, then the active game state,
 * and it ages particles only when that state is not paused. Draw hands all rendering to
 * ForwardRenderer, while DrawScene and DrawHUD pass through to the active state when there is one.
 * The constructor stores the game statically, so GetInstance returns null before any game is
 * built. Window resizes and full-screen toggles reach the back buffer and raise OnWindowResize.
 * The base-to-window factors read the current back buffer, so they follow those changes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework
{
    /// <summary>
    /// The framework's game class and its only instance. Positions in menus and HUDs are given in a
    /// base coordinate system of BaseWidth x BaseHeight and scaled to the window when drawn.
    /// </summary>
    public class XnInSightGame : Game
    {
        private static XnInSightGame Instance;

        protected GraphicsDeviceManager _graphics;
        private ContentManager _embeddedContent;
        private SpriteBatch _globalSpriteBatch;
        private bool _debugFlag;

        private int _baseWidth = 1280;
        private int _baseHeight = 720;
        /// <summary>
        /// Holds the last client size that was applied; the ClientSizeChanged handler compares
        /// against it to skip repeats.
        /// </summary>
        private Point _windowSize = new Point(1280, 720);

        /// <summary>
        /// Raised after the back buffer has followed a new window size or a full-screen toggle.
        /// </summary>
        public event EventHandler OnWindowResize;

        public XnInSightGame()
        {
            // Set first, so GetInstance works while the rest of construction runs; building a
            // second game replaces it.
            Instance = this;
            _graphics = new GraphicsDeviceManager(this);
            _graphics.PreferredBackBufferWidth = _baseWidth;
            _graphics.PreferredBackBufferHeight = _baseHeight;
            Content.RootDirectory = "Content";
            // Uses the same Services as Content, but has its own root folder and its own cache of
            // loaded assets.
            _embeddedContent = new ContentManager(Services, "EmbeddedContent");
            IsMouseVisible = true;
            Window.AllowUserResizing = true;
            Window.ClientSizeChanged += (s, e) =>
            {
                // Applying the new size can report the same size again; only a real change resizes.
                if (Window.ClientBounds.Width <= 0 || Window.ClientBounds.Height <= 0 ||
                    (Window.ClientBounds.Width == _windowSize.X && Window.ClientBounds.Height == _windowSize.Y))
                    return;
                // Recorded before ApplyChanges, so a ClientSizeChanged raised while applying sees
                // an equal size and returns.
                _windowSize = new Point(Window.ClientBounds.Width, Window.ClientBounds.Height);
                _graphics.PreferredBackBufferWidth = _windowSize.X;
                _graphics.PreferredBackBufferHeight = _windowSize.Y;
                _graphics.ApplyChanges();
                RaiseWindowResize();
            };
        }

        public static XnInSightGame GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// Every registered game state is initialized once, after the graphics device exists.
        /// </summary>
        protected override void Initialize()
        {
            // base.Initialize runs first, and with it the components' initialization and
            // LoadContent, so the states initialize after those.
            base.Initialize();
            _globalSpriteBatch = new SpriteBatch(GraphicsDevice);
            // Only states registered with GameStateManager before this point get Initialize; a
            // state added later is not initialized here.
            foreach (GameState state in GameStateManager.getInstance().GameStates)
            {
                state.Initialize();
            }
        }

        /// <summary>
        /// Input first, then the control units built on it, then the active state.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // Seconds since the last update as a float; for example, about 0.0167 for a 60 Hz
            // step.
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            InputSystem.getInstance().Update();
            ControlManager.getInstance().Update(dt);

            GameState active = GameStateManager.getInstance().ActiveGameState;
            if (active != null)
            {
                // A paused state still gets Update; only the particles stop. With no active state,
                // the particles do not update either.
                active.Update(dt);
                // Particles only age while play is running.
                if (!active.Pause)
                    ParticleSystemManager.GetInstance().Update(dt);
            }
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            // Draw itself draws nothing apart from base.Draw, which draws the drawable components.
            ForwardRenderer.GetInstance().Render(gameTime);
            base.Draw(gameTime);
        }

        public void DrawScene(GameTime gameTime)
        {
            if (GameStateManager.getInstance().ActiveGameState != null)
                GameStateManager.getInstance().ActiveGameState.DrawScene(gameTime);
        }

        public void DrawHUD(GameTime gameTime)
        {
            if (GameStateManager.getInstance().ActiveGameState != null)
                GameStateManager.getInstance().ActiveGameState.DrawHUD(gameTime);
        }

        private void RaiseWindowResize()
        {
            // The null check skips raising the event when nothing has subscribed.
            if (OnWindowResize != null)
                OnWindowResize(this, EventArgs.Empty);
        }

        public int BaseWidthToWindow(int x)
        {
            // The result is truncated toward zero: with a 1920-wide back buffer the factor is
            // 1920/1280 = 1.5, so 101 becomes 151 (from 151.5).
            return (int)(x * BaseWidthToWindowFactor);
        }

        public int BaseHeightToWindow(int y)
        {
            return (int)(y * BaseHeightToWindowFactor);
        }

        public float BaseWidthToWindowFactor
        {
            // Nothing is cached; for example, a back buffer 640 wide gives 0.5, and 2560 wide
            // gives 2.
            get { return (float)GraphicsDevice.PresentationParameters.BackBufferWidth / _baseWidth; }
        }

        public float BaseHeightToWindowFactor
        {
            get { return (float)GraphicsDevice.PresentationParameters.BackBufferHeight / _baseHeight; }
        }

        public int BaseWidth
        {
            get { return _baseWidth; }
        }

        public int BaseHeight
        {
            get { return _baseHeight; }
        }

        public Viewport FullWindowViewport
        {
            // Built from the back buffer size at the time of the call, so it always covers the
            // whole current window.
            get { return new Viewport(0, 0, GraphicsDevice.PresentationParameters.BackBufferWidth, GraphicsDevice.PresentationParameters.BackBufferHeight); }
        }

        public ContentManager EmbeddedContent
        {
            get { return _embeddedContent; }
        }

        public SpriteBatch GlobalSpriteBatch
        {
            get { return _globalSpriteBatch; }
        }

        public bool DebugFlag
        {
            get { return _debugFlag; }
            set { _debugFlag = value; }
        }

        public bool FullScreenEnable
        {
            get { return _graphics.IsFullScreen; }
            set
            {
                // Setting the value it already has returns early, with no ApplyChanges and no
                // OnWindowResize.
                if (_graphics.IsFullScreen == value)
                    return;
                _graphics.IsFullScreen = value;
                _graphics.ApplyChanges();
                // Raised here as well, so listeners hear of every toggle; if ClientSizeChanged
                // then reports a new size, they are told a second time.
                RaiseWindowResize();
            }
        }
    }
}
