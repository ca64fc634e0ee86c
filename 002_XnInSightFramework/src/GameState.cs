/*
 * Base class for one screen of the game, with its lifecycle kept in _status. Construction
 * registers the state with the manager by name as notInitialized. Initialize moves it to
 * notLoaded, LoadContent to inactive, Enter to active and Leave back to inactive; UnloadContent
 * returns it to notLoaded. Initialize also wires two things: a window resize recomputes the
 * base-to-window scale, and toggling IsDrawnEveryFrame hooks or unhooks PostEffectPass on the
 * renderer's after-scene event.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace XnInSightFramework
{
    public class GameState
    {
        public enum State
        {
            notInitialized,
            notLoaded,
            active,
            inactive
        };

        protected State _status;
        protected GameStateManager _gameStateManager;
        protected String _name;

        private bool _holdInMemory;
        protected bool _isDrawn;
        private bool _pause;

        public event EventHandler OnVisibiltyChangedToTrue;
        public event EventHandler OnVisibiltyChangedToFalse;
        public event EventHandler<GenericEventArgs<bool>> OnPause;

        protected float _xScale = 1.0f;
        protected float _yScale = 1.0f; // scale to change from base coordinate system to window coordiante system

        public GameState(String name, GameStateManager gameStateManager)
        {
            _name = name;
            _status = State.notInitialized; //new game states are initialzed not before the ressources are loaded
            _gameStateManager = gameStateManager;
            _gameStateManager.addGameState(name, this);
        }

        /// <summary>
        /// Each call adds another set of handlers, so it should run once per instance, and
        /// overrides must call it. The resize handler does nothing when there is no main menu. It
        /// throws when a main menu exists but its MenuSelections is still null.
        /// </summary>
        public virtual void Initialize()
        {
            _status = State.notLoaded;
            XnInSightGame.GetInstance().OnWindowResize += (s, e) =>
            {
                if (GameStateManager.getInstance().Mainmenu != null)
                {
                    if (GameStateManager.getInstance().Mainmenu.MenuSelections == null)
                    {
                        throw new Exception("Initialize the Mainmenu and its MenuSelections item first, don't forget to call base.Initialize() if you're override it, or do the necesseray steps your self");
                    }

                    // The scale uses the main menu's stored base size. For example, a back buffer
                    // 1280 wide with xSize 1920 gives _xScale ≈ 0.667.
                    _xScale = ((float)XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferWidth / GameStateManager.getInstance().Mainmenu.MenuSelections.IntProperties["xSize"]);
                    _yScale = ((float)XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferHeight / GameStateManager.getInstance().Mainmenu.MenuSelections.IntProperties["ySize"]);  // scale to change from base coordinate system to window coordiante system
                }
            };

            OnVisibiltyChangedToTrue += (s, e) =>
            {
                ForwardRenderer.GetInstance().AfterSceneRendering += new EventHandler(PostEffectPass);
            };


            OnVisibiltyChangedToFalse += (s, e) =>
            {
                // Removing a freshly built delegate still works, because delegate equality
                // compares target and method and so matches the one added above.
                ForwardRenderer.GetInstance().AfterSceneRendering -= new EventHandler(PostEffectPass);
            };
        }

        public virtual void LoadContent()
        {
            _status = State.inactive;
        }

        public virtual void UnloadContent()
        {
            _status = State.notLoaded;
        }

        public virtual void Update(float dt)
        {

        }

        public virtual void Enter()
        {

            _status = State.active;

        }

        public virtual void Leave()
        {
            _status = State.inactive;
        }

        public virtual void DrawScene(GameTime gameTime)
        {
        }
        public virtual void DrawHUD(GameTime gameTime)
        { 
            
            
        }

        /// <summary>
        /// Copies the renderer's color map to the screen through the SimpleSceenDraw effect on a
        /// full-screen quad. An override replaces this copy.
        /// </summary>
        protected virtual void PostEffectPass(object sender, EventArgs e)
        {
            XnInSightFramework.ForwardRenderer.GetInstance().SimpleSceenDraw.Parameters["InputTexture"].SetValue( XnInSightFramework.ForwardRenderer.GetInstance().ColorMap);
            XnGraphicsHelper.DrawFullScreenQuad( XnInSightFramework.ForwardRenderer.GetInstance().SimpleSceenDraw);
            
        }

        public State Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }

        public string Name
        {
            get { return _name; }
        }

        public bool HoldInMemory
        {
            get { return _holdInMemory; }
            set { _holdInMemory = value; }
        }

        /// <summary>
        /// Raises a visibility event only on an actual change and passes null as its arguments.
        /// Those events attach or detach PostEffectPass, so assigning _isDrawn directly skips that.
        /// </summary>
        public bool IsDrawnEveryFrame
        {
            get { return _isDrawn; }
            set 
            {
                if (_isDrawn == value)
                {
                    return;
                }
                _isDrawn = value;
                if (_isDrawn && OnVisibiltyChangedToTrue != null)
                {
                    OnVisibiltyChangedToTrue(this, null);
                }
                if (!_isDrawn && OnVisibiltyChangedToFalse != null)
                {
                    OnVisibiltyChangedToFalse(this, null);
                }
            }
        }

        /// <summary>
        /// OnPause fires only on a change and carries the new value.
        /// </summary>
        public bool Pause
        {
            get { return _pause; }

            set
            {
                if (_pause != value)
                {
                    _pause = value;
                    if (OnPause != null)
                    {
                        OnPause(this, new GenericEventArgs<bool>(value));
                    }
                }
            }
        }
    }
}
