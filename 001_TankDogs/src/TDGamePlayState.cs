/*
 * Runs the in-match game state. It reads the player count and game mode chosen in the main menu,
 * then builds the level, the players, their collision rules and a pause menu. Each frame it
 * updates the level, game mode, players, physics and spectator camera in that order. Drawing goes
 * through one camera per player in split screen, or through a single free spectator camera toggled
 * with C, followed by a HUD pass and an optional bloom and depth-of-field pass. The per-player
 * viewports are laid out in BuildViewPorts, which runs again on window resize and whenever the
 * game mode starts or ends, because a finished round enlarges the winner's screen. Enter and Leave
 * must be paired so each control unit's Back handler is attached once while the state is active,
 * and LoadContent must run again after UnloadContent before anything is updated or drawn.
 */
using System;
using XnInSightFramework;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace TankDogs
{
    /// <summary>
    /// the GamePlayState of the game. The game is rendered here(via DrawScene). It can be only pausedm via the 
    /// Pause property and focused via the focus event which is fired when the player press back. The game pause
    /// when the player loses focus.
    /// </summary>
    class TDGamePlayState:GamePlayState
   {
        /// <summary>
        /// Shared by every player's screen; PostEffectPass runs it once over the whole color map.
        /// </summary>
        Bloom bloom;
        /// <summary>
        /// One depth-of-field effect per player, indexed like _Players; LoadContent sizes the
        /// array, and BuildViewPorts fills it for the current viewport sizes.
        /// </summary>
        DepthOfField[] dof;
        Level _CurrentLevel;
        PhysicManagement physics;
        /// <summary>
        /// Free camera over the full window; while its ControlEnable is true, DrawScene and
        /// PostEffectPass use it instead of the player cameras, and the game-mode HUD, player HUDs
        /// and menu are skipped.
        /// </summary>
        SpectatorCamera _SpecCam;
        /// <summary>
        /// Toggled with P; when false, PostEffectPass falls back to the base pass.
        /// </summary>
        bool _PostprocessingEnable = true;
        int _numberOfPlayers;
        Player[] _Players;
        GameMode _GameMode;
        
        GameMenu _GameMenu;
        /// <summary>
        /// Index of the winning player, or -1 while a round is running; set by the game mode's
        /// start and end events and read by BuildViewPorts to choose between the equal layout and
        /// the winner-enlarged layout.
        /// </summary>
        int playerWon = -1;

        /// <summary>
        /// Seconds and frames counted since the last fps sample; DrawHUD turns them into fps about
        /// once a second.
        /// </summary>
        float totalTime;
        float numFrames;
        int fps;

        /// <summary>
        /// the game font
        /// </summary>
        SpriteFont debugTextFont;
        /// <summary>
        /// Text appended to the HUD line while DebugFlag is on; DrawHUD clears it after each draw,
        /// so it shows only what was set since the previous HUD draw.
        /// </summary>
        public string DebugString;

        /// <summary>
        /// Constructs a new TDGamePlayState 
        /// </summary>
        /// <param name="name">the name of the state</param>
        /// <param name="gameStateManager">the parent gamsStatemanager</param>
        public TDGamePlayState(string name, GameStateManager gameStateManager)
            : base(name, gameStateManager)
        {
        }     

        /// <summary>
        /// gegisters the KeyEvents, creates the camera, initialise and build the viewports and the objects.
        /// </summary>
        public override void Initialize()
        {
            // One keyboard handler serves every toggle; each branch reacts only to the press, not
            // the release, so a held key flips its setting once.
            InputSystem.getInstance().KeyBoardEvent += delegate(object s, LowInputEventArgs e)
            {
                if (e.pressedKey == Keys.C && 
                    e.state == InputState.Pressed)
                {
                    // Entering spectator mode also flips Pause, so the match stands still while
                    // the free camera is driven; onBack resets both flags to leave spectator mode.
                    _SpecCam.ControlEnable = !_SpecCam.ControlEnable;
                    base.Pause = !base.Pause;
                }

                if (e.pressedKey == Keys.F && 
                    e.state == InputState.Pressed)
                {
                    XnInSightGame.GetInstance().FullScreenEnable = !XnInSightGame.GetInstance().FullScreenEnable;

                }

                if (e.pressedKey == Keys.F1 && 
                    e.state == InputState.Pressed)
                {
                    XnInSightGame.GetInstance().DebugFlag = !XnInSightGame.GetInstance().DebugFlag;
               }
                
                if (e.pressedKey == Keys.F2 && 
                    e.state == InputState.Pressed)
                {
                    DebugDraw.DrawBoxes= !DebugDraw.DrawBoxes;
                }

                if (e.pressedKey == Keys.F3 && 
                    e.state == InputState.Pressed)
                {
                    DebugDraw.DrawRays= !DebugDraw.DrawRays;
                }
                if (e.pressedKey == Keys.F4 && 
                    e.state == InputState.Pressed)
                {
                    DebugDraw.DrawTriangles = !DebugDraw.DrawTriangles;
                }
                if (e.pressedKey == Keys.P && 
                    e.state == InputState.Pressed)
                {
                    _PostprocessingEnable = !_PostprocessingEnable;
                }
            };
            // Debug drawing starts with only boxes enabled, and F2 toggles those; lines and models
            // have no key in this handler.
            XnInSightGame.GetInstance().DebugFlag = false;
            DebugDraw.DrawBoxes = true;
            DebugDraw.DrawLines = false;
            DebugDraw.DrawRays = false;
            DebugDraw.DrawTriangles = false;
            DebugDraw.DrawModels = false;

            // Starts disabled and bound to player one's controls; OnWindowResize restores the same
            // position and look-at point.
            _SpecCam = new SpectatorCamera(XnInSightGame.GetInstance().FullWindowViewport,
                    ControlManager.getInstance().PlayerControls(PlayerIndex.One),
                    45.0f, 10, 10000, 5f, 1f);
            _SpecCam.ControlEnable = false;
            _SpecCam.Position = new Vector3(2424.498f, 1106.131f, -64.40742f);
            _SpecCam.lookAt = new Vector3(2423.674f, 1105.565f, -64.40631f);
            physics = PhysicManagement.GetInstance();

            // Reads _GameMenu at the moment the event fires, recentres the menu on the base
            // resolution, then rebuilds the viewports and the camera through OnWindowResize.
            XnInSightGame.GetInstance().OnWindowResize += delegate(object s, EventArgs e)
            {
                _GameMenu.X = (XnInSightGame.GetInstance().BaseWidth - _GameMenu.Width) / 2;
                _GameMenu.Y = (XnInSightGame.GetInstance().BaseHeight - _GameMenu.Height) / 2;
                this.OnWindowResize(s, e);
            };

            _GameMenu = new GameMenu();
            _GameMenu.OnShow += delegate(object s, EventArgs e)
            {
                base.Pause = true;
            };

            _GameMenu.OnHide += delegate(object s, EventArgs e)
            {
                base.Pause = false;
            };

            _GameMenu.OnMainMenuBack += delegate(object s, EventArgs e)
            {
                _GameMenu.Hide();
            };
            // X is centred first; Height is set to a third of the base width before Y is centred,
            // because Y depends on Height.
            _GameMenu.X = (XnInSightGame.GetInstance().BaseWidth - _GameMenu.Width) / 2;
            _GameMenu.Height = XnInSightGame.GetInstance().BaseWidth / 3;
            _GameMenu.Y = (XnInSightGame.GetInstance().BaseHeight - _GameMenu.Height) / 2;
           
            // Each menu point is stacked below the previous one: its Y grows by the previous
            // point's Y and Height plus a gap, 10 pixels except 60 before the main-menu point. For
            // example, with p1 at Y 50 and 40 pixels tall, p2 ends up 100 beyond its starting Y.
            GameMenuPoint p1 = new GameMenuPoint(_GameMenu,
                "",
                "Menu//GameMenu//Return",
                "Menu//GameMenu//ReturnSelected");
            p1.OnActivated += delegate(object s, GenericEventArgs<GameMenuPoint.MenuArguments> e)
            {
                _GameMenu.Hide();
            };
            p1.Y = 50;

            GameMenuPoint p2 = new GameMenuPoint(_GameMenu,
                "",
                "Menu//GameMenu//Restart",
                "Menu//GameMenu//RestartSelected");
            // Restart only calls StartGame on the current game mode; the level and players stay
            // loaded.
            p2.OnActivated += delegate(object s, GenericEventArgs<GameMenuPoint.MenuArguments> e)
            {
                _GameMode.StartGame();
            };
            p2.Y +=10+p1.Y+p1.Height;

            GameMenuPoint p3 = new GameMenuPoint(_GameMenu,
                "",
                "Menu//GameMenu//Menu",
                "Menu//GameMenu//MenuSelected");
            p3.OnActivated += delegate(object s, GenericEventArgs<GameMenuPoint.MenuArguments> e)
            {
                // Hides the menu first, which clears Pause through OnHide, then makes the state
                // named "mainmenu" active.
                _GameMenu.Hide();
                GameStateManager.getInstance().ActiveGameState = GameStateManager.getInstance().getGameState("mainmenu");
            };
            p3.Y +=60+p2.Y+p2.Height;
                        GameMenuPoint p4 = new GameMenuPoint(_GameMenu,
                "",
                "Menu//GameMenu//Exit",
                "Menu//GameMenu//ExitSelected");
            p4.OnActivated += delegate(object s, GenericEventArgs<GameMenuPoint.MenuArguments> e)
            {
                XnInSightGame.GetInstance().Exit();
            };
            p4.Y +=10+p3.Y+p3.Height;
            

            _GameMenu.AddSubMenuPoint(p1);
            _GameMenu.AddSubMenuPoint(p2);
            _GameMenu.AddSubMenuPoint(p3);
            _GameMenu.AddSubMenuPoint(p4);
            // base.Initialize runs last, after the camera, menu and handlers exist.
            base.Initialize();
        }

        /// <summary>
        /// intiialises and loads the level
        /// </summary>
        public override void LoadContent()
        {
            // The level is always TestLevel; the player count and game mode come from the main
            // menu's selections, keyed "NumberOfPlayers" and "GameMode".
            _CurrentLevel = new TestLevel();
            var selections = GameStateManager.getInstance().Mainmenu.MenuSelections;

            _numberOfPlayers = selections.IntProperties["NumberOfPlayers"];
            bloom=new Bloom();
            // Sized to the player count here but filled only by BuildViewPorts, so it must not be
            // read before that call below.
            dof = new DepthOfField[_numberOfPlayers];

            string mode = selections.StringProperties["GameMode"];
            // Only "DeathMatch" is accepted; any other string throws before players or collision
            // rules are created.
            switch ( mode )
            {
                case "DeathMatch":
                    _GameMode = new DeathMatch();
                    break;
                default:
                    throw new Exception("Unknown Game Mode.");
            }

            // Players's creation
            _Players = new Player[_numberOfPlayers];
            // Player i takes PlayerIndex i, and BuildViewPorts positions at most four screens.
            // Each tank gets two rules against the level geometry, one for the hull and one for
            // its projectiles, with 10 and 20 as the last argument, and its bounding volume is
            // registered for pickups.
            for (int i=0; i < _numberOfPlayers; i++)
            {
                // player creation
                _Players[i]=new Player((PlayerIndex)i,new Viewport());
                // get tank
                _Players[i].PlayerTank.LoadContent( XnInSightGame.GetInstance().Content );
                
                // tank collision tests
                physics.AddCollisionTestRule(new CollisionTestRule(_CurrentLevel.EntitiesBoundingVolumes,
                    _Players[i].PlayerTank.BoundingVolume,
                    TestCorrectness.Triangle,
                    10f)
                ); 
                // projectiles collsion tests
                physics.AddCollisionTestRule(new CollisionTestRule(_CurrentLevel.EntitiesBoundingVolumes,
                    _Players[i].PlayerTank.Weapon.Projectiles.BoundlingVolume,
                    TestCorrectness.Triangle,
                    20f)
                );

                // pickable items collsion tests
                physics.AddPickableBoundingVolumeCollections(_Players[i].PlayerTank.BoundingVolume);
            }

            // viewports must be build before game mode
            BuildViewPorts();

            // game mode
            _GameMode.Initialise();
            _GameMode.LoadContent();
            // The start and end handlers are attached after Initialise and LoadContent but before
            // the StartGame call at the end of this method. Both rebuild the viewports, start with
            // -1 for a running round, and end with the winner index from the event.
            _GameMode.OnStart += delegate(object s, EventArgs e) {
                    playerWon = -1;
                    BuildViewPorts();
            };
            _GameMode.OnEnd += delegate(object s, GenericEventArgs<int> e) {
                    playerWon = e.Arg;
                    BuildViewPorts();
            };

            // load content
            _CurrentLevel.LoadContent();
            // The font comes from embedded content, not from the game's Content manager used for
            // the tanks.
            debugTextFont = XnInSightGame.GetInstance().EmbeddedContent.Load<SpriteFont>("DebugText");
            _GameMenu.LoadContent();
            base.LoadContent();

            // The round starts only after all content, including the level and the menu, is
            // loaded.
            _GameMode.StartGame();
        }

        /// <summary>
        /// unloads the current level. It has to be load again before rendering.
        /// </summary>
        public override void UnloadContent()
        {
            // After this the state holds no level or game mode and every player slot is null, so
            // LoadContent must run again before Update or any draw call.
            _GameMode = null;

            // level
            _CurrentLevel.UnloadContent();
            _CurrentLevel = null;

            // players
            for (int i = 0; i < _Players.Length; i++)
            {
                // Each tank unloads its own content before its slot is cleared; the array keeps
                // its length.
                _Players[i].PlayerTank.UnloadContent();
                _Players[i] = null;
            }

            // clear physics
            PhysicManagement.GetInstance().Clear();
            // clear lights
            LightManager.GetInstance().Clear();
            //clear particle systems
            ParticleSystemManager.GetInstance().Clear();

            // Before this, the physics, light and particle managers are emptied; they are shared
            // singletons, so otherwise the collision rules and pickable volumes added in
            // LoadContent would remain.
            base.UnloadContent();
        }

        /// <summary>
        /// Enters the state and callsbase.Enter(). Registers the back events.
        /// Updates and draws
        /// </summary>
        public override void Enter() 
        {
            // for each controlunit register back event
            ControlManager cm = ControlManager.getInstance();
            // Subscribes onBack on each control unit ControlManager reports, counting from
            // PlayerIndex.One; Leave removes the same handlers, so calling Enter twice without
            // Leave would deliver Back twice.
            for (int i = 0; i < cm.NumberOfPlayers; i++)
            {
                cm.PlayerControls(PlayerIndex.One + i).onBack += new ControlUnit.onBackHandler(this.onBack);
            }

            base.Pause = false;
            base.Enter();
        }

        /// <summary>
        /// leaves the state and calls base.Leave(). De-Registers the back events.
        /// Stops updating and drawing
        /// </summary>
        public override void Leave() 
        {
            // Pauses before the handlers are removed and base.Leave runs.
            base.Pause = true;

            // for each controlunit de-register back event
            ControlManager cm = ControlManager.getInstance();
            for (int i = 0; i < cm.NumberOfPlayers; i++)
            {
                // A new delegate for the same method on the same instance compares equal, so -=
                // removes the handler that Enter added.
                cm.PlayerControls(PlayerIndex.One + i).onBack -= new ControlUnit.onBackHandler(this.onBack);
            }

            base.Leave();
        }

        /// <summary>
        /// updates all game objects(tank,camera,container etc.)
        /// </summary>
        /// <param name="dt">time since last update call</param>
        public override void Update(float dt) 
        {
            // update world
            _CurrentLevel.Update(dt);
            // update game mode
            _GameMode.Update(dt);
            // update players
            foreach (Player p in _Players)
            {
                // Players update after the level and game mode, and physics after the players, so
                // collisions are resolved against this frame's positions; the camera updates last.
                p.Update(dt);
            }
            // update physic collsions
            physics.Update(dt);
            //update camera
            _SpecCam.Update(dt);

            base.Update(dt);
        }

        #region Rendering
        /// <summary>
        /// draws the whole scene(on hand-held 3D, on X360 SplitScreen)
        /// </summary>
        /// <param name="gameTime">ingame time</param>
        public override void DrawScene(GameTime gameTime) 
        {
            // In spectator mode the scene is drawn once through the free camera and the method
            // returns, skipping the game mode's per-player drawing.
            if (_SpecCam.ControlEnable)
            {
                _SpecCam.Begin();
                _CurrentLevel.Draw(_SpecCam);
                foreach (Player p in _Players)
                {
                    p.Draw(_SpecCam);
                }
                ParticleSystemManager.GetInstance().Draw(_SpecCam);
                _SpecCam.End();
                return;
            }
            // Otherwise each player's camera renders the whole scene, including every player, into
            // that player's viewport; GameMode.DrawScene then adds drawing for that player's
            // number.
            foreach (Player p in _Players)
            {
                p._CamToRender.Begin();
                _CurrentLevel.Draw(p._CamToRender);
                foreach (Player otherp in _Players)
                {
                    otherp.Draw(p._CamToRender);
                }
                ParticleSystemManager.GetInstance().Draw(p._CamToRender);
                GameMode.DrawScene(p._CamToRender,p.PlayerNumber);
                p._CamToRender.End();

            }
        }

        /// <summary>
        /// draws the HUD(Head Up Display). Game and Debug information are shown here
        /// </summary>
        /// <param name="gameTime">ingame time</param>
        public override void DrawHUD(GameTime gameTime) 
        {
            // The status line lists the key toggles with their current state and is drawn at the
            // bottom left, 16 pixels above the back buffer's bottom edge, with additive blending.
            string toPrint = "";
            if (XnInSightGame.GetInstance().FullScreenEnable)
            {
                toPrint += "     [F-FullScreen ON]";
            }
            else
            {
                toPrint += "     [F-FullScreen OFF]";
            }

            if (XnInSightGame.GetInstance().DebugFlag)
            {
                toPrint += "     [F1-F4-DebugMode ON]";
            }
            else
            {
                toPrint += "     [F1-F4-DebugMode OFF]";
            }

            if (_SpecCam.ControlEnable)
            {
                toPrint += "     [C-SpectatorMode ON]";
            }
            else
            {
                toPrint += "     [C-SpectatorMode OFF]";
            }

            if (_PostprocessingEnable)
            {
                toPrint += "     [P-PostProcessing ON]";
            }
            else
            {
                toPrint += "     [P-PostProcessing OFF]";
            }
 
            // Debug messages appear only in debug mode and only when something wrote to
            // DebugString since the last HUD draw.
            if (XnInSightGame.GetInstance().DebugFlag && DebugString !="")
            {
                toPrint += "      DebugMessages: " + DebugString;
            }
       
            SpriteBatch sb = XnInSightGame.GetInstance().GlobalSpriteBatch;
            sb.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            
			sb.DrawString(debugTextFont, "fps: " + fps.ToString()+toPrint,
			new Vector2(20, XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferHeight-16), Color.White);
            sb.End();

            // fps is resampled once more than a second has gathered: for example, 61 frames over
            // 1.02 seconds gives (int)59.8 = 59, and both counters restart from zero.
            totalTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            numFrames++;
            if (totalTime > 1.0f)
            {
                fps = (int)(numFrames / totalTime);
                totalTime = 0;
                numFrames = 0;
            }
            // Cleared after drawing, so a caller must set DebugString every frame for it to stay
            // visible.
            DebugString = "";

            // Spectator mode shows only the status line: the game-mode HUD, player HUDs and menu
            // are skipped.
            if (_SpecCam.ControlEnable)
                return;

            _GameMode.DrawHud();
            // The condition covers only the loop: player HUDs are hidden while the state is
            // paused, for example while the menu is open, but the game-mode HUD and the menu still
            // draw, with the menu last so it sits on top.
            if(Pause== false)
            foreach (Player p in _Players)
            {
                p.DrawHud();
            }
            _GameMenu.Draw();
        }
        #endregion

        /// <summary>
        /// Applies the post-effects( only bloom and depth-of-field).
        /// </summary>
        /// <param name="sender">EventSender</param>
        /// <param name="e">EventArguments</param>
        protected override void PostEffectPass(object sender, EventArgs e)
        {
            // With post-processing off, the base pass draws the frame instead.
            if (!_PostprocessingEnable)
            {
                base.PostEffectPass(sender, e);
                return;
            }

            // Bloom always runs over the full color map; each player in sniffing mode then gets
            // depth of field on the bloomed image, focused at that player's RelativeCamDistance.
            Texture2D colormap = ForwardRenderer.GetInstance().ColorMap;
            bloom.SetInputTexture(0, colormap);
            bloom.CalculatePosteffectResult();

            for (int i = 0; i < _Players.Length; i++)
            {
                if (_Players[i].IsSniffing)
                {
                    dof[i].Focus = _Players[i].RelativeCamDistance;
                    dof[i].SetInputTexture(0, bloom.ResultTexture);
                    dof[i].CalculatePosteffectResult();
                }
            }

            // The bloom result is drawn first, and each sniffing player's depth-of-field result is
            // drawn over it; in spectator mode the depth-of-field results are computed but not
            // drawn.
            bloom.DrawPosteffectResult();

            if (_SpecCam.ControlEnable)
                return;

            for (int i = 0; i < _Players.Length; i++)
            {
                 if(_Players[i].IsSniffing)
                    dof[i].DrawPosteffectResult();
            }
        }
      
        /// <summary>
        /// Lays out one viewport per player from the back-buffer size, with margins scaled by the
        /// ratio of the back buffer to the resolution chosen in the main menu ("xSize", "ySize").
        /// Viewport is a struct, so each one is copied, changed and written back to PlayerScreen.
        /// </summary>
        protected void BuildViewPorts()
        {
            _xScale = (float)XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferWidth / GameStateManager.getInstance().Mainmenu.MenuSelections.IntProperties["xSize"];
            _yScale = (float)XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferHeight / GameStateManager.getInstance().Mainmenu.MenuSelections.IntProperties["ySize"];

            // Margins are 20 units of the chosen resolution; with a 1280x720 back buffer and the
            // same selection, both scales are 1 and both insets are 20.
            int xInsets = (int)(20 * _xScale) ;
            int yInsets = (int)(20 * _yScale);

            int num = _Players.Length;
            // While no one has won, the screens are equal: one player gets the full window minus
            // margins, two players split it left and right, and three or four share quadrants,
            // with the fourth quadrant left empty for three players.
            if (playerWon < 0)
            {
                if (num == 1)
                {
                    Viewport v = _Players[0].PlayerScreen;
                    v.Width = XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferWidth - xInsets - xInsets ;
                    v.Height = XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferHeight - yInsets - yInsets;
                    v.X = xInsets ;
                    v.Y = yInsets ;
                    _Players[0].PlayerScreen = v;

                }
                else if (num == 2)
                {
                    Viewport v = _Players[0].PlayerScreen;
                    // Half the width minus 1.5 margins leaves a full margin between the two
                    // halves: at 1280 wide each is 610, the first spans 20 to 630, and the second
                    // starts at (1280+20)/2 = 650.
                    v.Width = XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferWidth / 2 - (int)(1.5f * xInsets); // half
                    v.Height = XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferHeight - yInsets - yInsets;
                    v.X = xInsets;
                    v.Y = yInsets;
                    _Players[0].PlayerScreen = v;

                    Viewport v1 = _Players[1].PlayerScreen;
                    v1.Width = XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferWidth / 2 - (int)(1.5f * xInsets);
                    v1.Height = XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferHeight - yInsets - yInsets;
                    v1.X = (XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferWidth + xInsets) / 2;
                    v1.Y = yInsets;
                    _Players[1].PlayerScreen = v1;


                }
                else if (num >= 3)
                {
                    Viewport v = _Players[0].PlayerScreen;
                    v.Width = XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferWidth / 2 - (int)(1.5f * xInsets);
                    // Heights follow the same rule: at 720 high each is 330, the top row starts at
                    // 20, and the bottom row starts at (720+20)/2 = 370.
                    v.Height = XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferHeight / 2 - (int)(1.5f * yInsets);
                    v.X = xInsets;
                    v.Y = yInsets;
                    _Players[0].PlayerScreen = v;

                    Viewport v1 = _Players[1].PlayerScreen;
                    v1.Width = XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferWidth / 2 - (int)(1.5f * xInsets);
                    v1.Height = XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferHeight / 2 - (int)(1.5f * yInsets);
                    v1.X = (XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferWidth + xInsets) / 2;
                    v1.Y = yInsets;
                    _Players[1].PlayerScreen = v1;

                    Viewport v2 = _Players[2].PlayerScreen;
                    v2.Width = XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferWidth / 2 - (int)(1.5f * xInsets);
                    v2.Height = XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferHeight / 2 - (int)(1.5f * yInsets);
                    v2.X = xInsets;
                    v2.Y = (XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferHeight + yInsets) / 2;
                    _Players[2].PlayerScreen = v2;

                    if (num > 3)
                    {
                        Viewport v3 = _Players[3].PlayerScreen;
                        v3.Width = XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferWidth / 2 - (int)(1.5f * xInsets);
                        v3.Height = XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferHeight / 2 - (int)(1.5f * yInsets);
                        v3.X = (XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferWidth + xInsets) / 2;
                        v3.Y = (XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferHeight + yInsets) / 2;
                        _Players[3].PlayerScreen = v3;

                    }
                }
            }
            else if ( playerWon >= 0)
            {
                // One player keeps the full screen after a round ends; the factors below only take
                // effect for two or more players.
                if (num == 1)
                {
                    Viewport v = _Players[0].PlayerScreen;
                    v.Width = XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferWidth - xInsets - xInsets;
                    v.Height = XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferHeight - yInsets - yInsets;
                    v.X = xInsets;
                    v.Y = yInsets;
                    _Players[0].PlayerScreen = v;
                    
                }

                float topLeftX;
                float topRightX;
                float topLeftY;
                float topRightY;
                float downLeftX;
                float downRightX;
                float downLeftY;
                float downRightY;
                // The winner's column and row get 1.25 halves of the width or height, and the
                // other column and row get 0.75; players 0 and 2 are on the left, 0 and 1 on top.
                // For playerWon 0 at 1280x720, the left width is (int)(1.25*640) - 30 = 770 and
                // the right width is 480 - 30 = 450, at X 20+770+20 = 810.
                float bound = 1.25f;
                if (playerWon == 0 || playerWon == 2)
                {
                    topLeftX = bound;
                    topRightX = 2 -bound;
                    downLeftX = bound;
                    downRightX = 2 - bound;
                }
                else
                {
                    topLeftX = 2 - bound;
                    topRightX = bound;
                    downLeftX = 2 - bound;
                    downRightX = bound;
                }

                // Row heights at 720 high: a winner in the top row gets 450 - 30 = 420 above, and
                // the bottom row starts at 20+420+20 = 460 with height 270 - 30 = 240.
                if (playerWon == 0 || playerWon == 1)
                {
                    topLeftY = bound;
                    topRightY = bound;
                    downLeftY = 2-bound;
                    downRightY = 2-bound;
                }
                else
                {
                    topLeftY = 2 - bound;
                    topRightY = 2 - bound;
                    downLeftY = bound;
                    downRightY = bound;
                }

                if ( num == 2)
                {
                    Viewport v = _Players[0].PlayerScreen;
                    v.Width =(int)( topLeftX*XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferWidth/2) - (int)(1.5f * xInsets);
                    v.Height = XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferHeight - yInsets - yInsets;
                    v.X = xInsets;
                    v.Y = yInsets;
                    _Players[0].PlayerScreen = v;

                    Viewport v1 = _Players[1].PlayerScreen;
                    v1.Width =(int)( topRightX*XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferWidth/2) - (int)(1.5f * xInsets);
                    v1.Height = XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferHeight - yInsets - yInsets;
                    // The right screen starts one margin after the left one ends, because the two
                    // widths now differ.
                    v1.X = v.X+v.Width+xInsets;
                    v1.Y = yInsets;
                    _Players[1].PlayerScreen = v1;
                }
                else if (num >= 3)
                {
                    Viewport v = _Players[0].PlayerScreen;
                    v.Width = (int)(topLeftX * XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferWidth / 2) - (int)(1.5f * xInsets);
                    v.Height = (int)(topLeftY * XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferHeight / 2) - (int)(1.5f * yInsets);
                    v.X = xInsets;
                    v.Y = yInsets;
                    _Players[0].PlayerScreen = v;

                    Viewport v1 = _Players[1].PlayerScreen;
                    v1.Width = (int)(topRightX * XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferWidth / 2) - (int)(1.5f * xInsets);
                    v1.Height = (int)(topRightY * XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferHeight / 2) - (int)(1.5f * yInsets);
                    v1.X = v.X+v.Width+xInsets;
                    v1.Y = yInsets;
                    _Players[1].PlayerScreen = v1;

                    Viewport v2 = _Players[2].PlayerScreen;
                    v2.Width = (int)(downLeftX * XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferWidth / 2) - (int)(1.5f * xInsets);
                    v2.Height = (int)(downLeftY * XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferHeight / 2) - (int)(1.5f * yInsets);
                    v2.X = xInsets;
                    // Lower screens start one margin below the screen above them in the same
                    // column; v3 is placed from v2's right edge and v1's bottom.
                    v2.Y =v.Y+v.Height+yInsets;
                    _Players[2].PlayerScreen = v2;

                    if (num > 3)
                    {
                        Viewport v3 = _Players[3].PlayerScreen;
                        v3.Width = (int)(downRightX * XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferWidth / 2) - (int)(1.5f * xInsets);
                        v3.Height = (int)(downRightY * XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferHeight / 2) - (int)(1.5f * yInsets);
                        v3.X =v2.X+v2.Width+xInsets;
                        v3.Y = v1.Y+v1.Height+yInsets;
                        _Players[3].PlayerScreen = v3;

                    }
                }
            }
            // Depth-of-field effects are rebuilt for the new viewport sizes each time the layout
            // changes; during LoadContent this is where dof is first filled.
            for (int i = 0; i < num; i++)
            {
                dof[i] = new DepthOfField(_Players[i].PlayerScreen);
            }
        }

        /// <summary>
        /// Acts only once the state has been drawn (_isDrawn); it then rebuilds the player
        /// viewports and returns the spectator camera to the full window and to the fixed start
        /// pose used in Initialize.
        /// </summary>
        protected void OnWindowResize(object sender, System.EventArgs e)
        {
            if (_isDrawn)
            {
                BuildViewPorts();
                _SpecCam.Viewport = XnInSightGame.GetInstance().FullWindowViewport;
                _SpecCam.Position = new Vector3(2424.498f, 1106.131f, -64.40742f);
                _SpecCam.lookAt = new Vector3(2423.674f, 1105.565f, -64.40631f);
            }
        }

        protected void onBack(object sender, InputEventArgs ie)
        {
            // On release, as the menu closes on a released Back: opening on the press let the
            // release of the same press close it again.
            if (ie.state == InputState.Released)
            {
                // When the free camera is active, Back leaves spectator mode and unpauses instead
                // of opening the menu; otherwise the menu opens for the control unit that sent
                // Back.
                if (_SpecCam.ControlEnable)
                {
                    _SpecCam.ControlEnable = !_SpecCam.ControlEnable;
                    base.Pause = false;
                    return;
                }
                _GameMenu.Show((ControlUnit)sender);
            }
        }
        #region Properties

        /// <summary>
        /// gets the current level
        /// </summary>
        public Level CurrentLevel
        {
            // Null after UnloadContent until LoadContent runs again.
            get{return _CurrentLevel;}
        }

        /// <summary>
        /// gets the current game mode
        /// </summary>
        public GameMode GameMode
        {
            // Null after UnloadContent until LoadContent runs again.
            get { return _GameMode; }
        }
        
        /// <summary>
        /// gets the players
        /// </summary>
        public Player[] Players
        {
            // Returns the field's own array, whose slots are null after UnloadContent.
            get { return _Players; }
        }
        
        #endregion

    }
}
