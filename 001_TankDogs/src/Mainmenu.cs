/*
 * Builds the pre-game menu state in two stages. A shared first menu, driven by player one, picks
 * the game mode, level and winning score; Continue then hands each player a menu of their own for
 * dog colour and chassis. Chooser handlers write every pick into _MenuSelections, whose defaults
 * are created in LoadContent, so Initialize must run before LoadContent. When every player has
 * pressed Ready, the state manager switches to GamePlay. Backing out of any player menu returns
 * everyone to the first menu.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using XnInSightFramework;

namespace TankDogs
{
    class Mainmenu : MainmenuState
    {
        protected string debuggingString;
        protected SpriteFont debugTextFont;

        #region Menus

        protected GameMenu _FirstMenu;
        protected GameMenu[] _PlayerMenus;
        /// <summary>
        /// Per-player progress. A player's entry stays none until they press Ready, and the game
        /// starts only when every entry is ready.
        /// </summary>
        protected enum SelectionStatus
        {
            none,
            ready
        }
        protected SelectionStatus[] _playerSelectionStatus;

        #endregion

        /// <summary>
        /// Read from the control manager in Initialize. It sizes _PlayerMenus and
        /// _playerSelectionStatus and selects which layout branch places the menus.
        /// </summary>
        protected int _NumberOfPlayer;

        protected Texture2D _BGImage;

        public Mainmenu(string name, GameStateManager gameStateManager)
            : base(name, gameStateManager)
        {
            debuggingString = "";
        }

        /// <summary>
        /// Quits the game only while the first menu is showing; while a player menu is up this does
        /// nothing.
        /// </summary>
        protected void onBack(object sender, InputEventArgs ie)
        {
            if (_FirstMenu.Visible)
            {
                XnInSightGame.GetInstance().Exit();
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            #region FirstMenu

            // Centred on the base resolution; the window-resize handler below reapplies the same
            // formula.
            _FirstMenu = new GameMenu();
            _FirstMenu.Height = 660;
            _FirstMenu.X = (XnInSightGame.GetInstance().BaseWidth - _FirstMenu.Width) / 2;
            _FirstMenu.Y = (XnInSightGame.GetInstance().BaseHeight - _FirstMenu.Height) / 2;
            // Backing out of the first menu, the top of the menu flow, quits the game.
            _FirstMenu.OnMainMenuBack += (object s, EventArgs e) =>
            {
                XnInSightGame.GetInstance().Exit();
            };

            GameMenuPointChooser gameModeChooser = new GameMenuPointChooser(_FirstMenu);
            _FirstMenu.AddSubMenuPoint(gameModeChooser);                        
            gameModeChooser.AddChooserOption("DeathMatch", "", "Menu//GameMenu//DeathMatch", "Menu//GameMenu//DeathMatchSelected");                        
            gameModeChooser.Y = 50;

            GameMenuPointGraphic titleGameMode = new GameMenuPointGraphic(_FirstMenu,
                "Menu//GameMenu//Title_GameMode");
            _FirstMenu.AddSubMenuPoint(titleGameMode);            
            // Each title is unlocked from its proportions, shrunk to 30% of its height and set 30
            // pixels above the chooser it labels.
            titleGameMode.SafeProportions = false;
            titleGameMode.Height = (int)(titleGameMode.Height * 0.3f);
            titleGameMode.Y = gameModeChooser.Y - 30;       


            GameMenuPointChooser levelChooser = new GameMenuPointChooser(_FirstMenu);
            _FirstMenu.AddSubMenuPoint(levelChooser);
            levelChooser.AddChooserOption("TestLevel", "", "Menu//GameMenu//TestLevel", "Menu//GameMenu//TestLevelSelected");
            // Stacked 40 pixels below the mode chooser. Because this uses +=, the offset is added
            // onto whatever Y the point already had.
            levelChooser.Y += 40 + gameModeChooser.Y + gameModeChooser.Height;

            GameMenuPointGraphic titleLevel = new GameMenuPointGraphic(_FirstMenu,
                "Menu//GameMenu//Title_Level");
            _FirstMenu.AddSubMenuPoint(titleLevel);            
            titleLevel.SafeProportions = false;
            titleLevel.Height = (int)(titleLevel.Height * 0.3f);
            titleLevel.Y = levelChooser.Y - 30;            


            GameMenuPointChooser winCritChooser = new GameMenuPointChooser(_FirstMenu);
            _FirstMenu.AddSubMenuPoint(winCritChooser);

            // The first option listed is 50, matching the WinCrit default set in LoadContent.
            winCritChooser.AddChooserOption("50", "", "Menu//GameMenu//50", "Menu//GameMenu//50Selected");
            winCritChooser.AddChooserOption("75", "", "Menu//GameMenu//75", "Menu//GameMenu//75Selected");
            winCritChooser.AddChooserOption("25", "", "Menu//GameMenu//25", "Menu//GameMenu//25Selected");            
            winCritChooser.Y += 40 + levelChooser.Y + levelChooser.Height;
            // The option name is the score itself, so choosing "75" stores WinCrit = 75. The names
            // must therefore stay numeric for Convert.ToInt32.
            winCritChooser.OnSelected += (object s, GenericEventArgs<GameMenuPoint.MenuArguments> e) =>
            {
                string winCritString = e.Arg.Name;

                _MenuSelections.IntProperties["WinCrit"] = Convert.ToInt32(winCritString);
            };

            GameMenuPointGraphic titleScore = new GameMenuPointGraphic(_FirstMenu,
                "Menu//GameMenu//Title_Score");
            _FirstMenu.AddSubMenuPoint(titleScore);            
            titleScore.SafeProportions = false;
            titleScore.Height = (int)(titleScore.Height * 0.3f);
            titleScore.Y = winCritChooser.Y - 30;


            GameMenuPoint continueMode = new GameMenuPoint(_FirstMenu, "", "Menu//GameMenu//Continue", "Menu//GameMenu//ContinueSelected");
            _FirstMenu.AddSubMenuPoint(continueMode);
            continueMode.Y += 60 + winCritChooser.Y + winCritChooser.Height;
            // Activating Continue swaps the shared menu for one menu per player.
            continueMode.OnActivated += (object s, GenericEventArgs<GameMenuPoint.MenuArguments> e) =>
            {
                _FirstMenu.Hide();

                // Menu i is bound to the controls of PlayerIndex i, which is what later lets
                // handlers recover the player index from the menu's ControllingPlayer.
                for (int i = 0; i < _PlayerMenus.Length; i++)
                {
                    _PlayerMenus[i].Show(ControlManager.getInstance().PlayerControls((PlayerIndex)i));
                }
            };


            GameMenuPointGraphic imageCredit = new GameMenuPointGraphic(_FirstMenu,
                "Menu//AuthorBanner");
            _FirstMenu.AddSubMenuPoint(imageCredit);
            // A banner 600 pixels wide, right-aligned and placed at the menu's bottom edge, since
            // its Y equals the menu height.
            imageCredit.X = _FirstMenu.Width - 600;
            imageCredit.Y = _FirstMenu.Height;
            imageCredit.Height = 60;
            imageCredit.Width = 600;
            imageCredit.SafeProportions = true;

            #endregion

            #region PlayerMenus
            // Player count comes from the control manager, so one menu is built per connected
            // controller.
            _NumberOfPlayer = ControlManager.getInstance().NumberOfPlayers;
            _PlayerMenus = new GameMenu[_NumberOfPlayer];

            for (int i = 0; i < _NumberOfPlayer; i++)
            {
                _PlayerMenus[i] = new GameMenu();
                // Each menu is 30% of the base width and 42.5% of the base height; at 1280x720
                // that is 384x306.
                _PlayerMenus[i].Width = (int)(XnInSightGame.GetInstance().BaseWidth * 0.3f);
                _PlayerMenus[i].Height = (int)(XnInSightGame.GetInstance().BaseHeight * 0.425f);
                // Backing out of any player menu closes all of them, re-enables their input,
                // clears every ready mark and returns to player one's first menu.
                _PlayerMenus[i].OnMainMenuBack += (object s, EventArgs e) =>
                {
                    foreach (GameMenu menu in _PlayerMenus)
                    {
                        menu.InputEnabled = true;
                        menu.Hide();
                    }
                    for (int j = 0; j < _NumberOfPlayer; j++)
                        _playerSelectionStatus[j] = SelectionStatus.none;
                    _FirstMenu.Show(ControlManager.getInstance().PlayerControls(PlayerIndex.One));
                };

                // PlayerHeader
                string playerNumber = "";
                // Picks the embedded header texture by name. A gamepad player gets one by slot,
                // PlayerOne to PlayerFour, and a keyboard-and-mouse player gets Keyboard instead.
                // Any other input type leaves the name empty.
                if (ControlManager.getInstance().PlayerControls((PlayerIndex)i).InputType == ControlUnit.ControlType.GamePad)
                {
                    if (i == 0)
                        playerNumber = "PlayerOne";
                    if (i == 1)
                        playerNumber = "PlayerTwo";
                    if (i == 2)
                        playerNumber = "PlayerThree";
                    if (i == 3)
                        playerNumber = "PlayerFour";
                }

                if (ControlManager.getInstance().PlayerControls((PlayerIndex)i).InputType == ControlUnit.ControlType.KeysAndMouse)
                    playerNumber = "Keyboard";

                GameMenuPointGraphic imagePlayer = new GameMenuPointGraphic(_PlayerMenus[i],
                    "");
                imagePlayer.Image = XnInSightGame.GetInstance().EmbeddedContent.Load<Texture2D>(playerNumber);
                _PlayerMenus[i].AddSubMenuPoint(imagePlayer);
                // Offset up and left of the menu origin so the 120x120 header overlaps the menu's
                // corner; the dog colour chooser starts directly beneath it.
                imagePlayer.X = -50;
                imagePlayer.Y = -50;
                imagePlayer.Width = imagePlayer.Height = 120;

                // Dog Color Chooser
                GameMenuPointChooser dogColorChooser = new GameMenuPointChooser(_PlayerMenus[i]);
                _PlayerMenus[i].AddSubMenuPoint(dogColorChooser);
                // Beige is listed first, matching the per-player DogColor default set in
                // LoadContent.
                dogColorChooser.AddChooserOption("Beige", "", "Menu//GameMenu//Beige", "Menu//GameMenu//BeigeSelected");
                dogColorChooser.AddChooserOption("Brown", "", "Menu//GameMenu//Brown", "Menu//GameMenu//BrownSelected");                
                dogColorChooser.AddChooserOption("White", "", "Menu//GameMenu//White", "Menu//GameMenu//WhiteSelected");
                dogColorChooser.Y = imagePlayer.Y + imagePlayer.Height;
                
                dogColorChooser.OnSelected += (object s, GenericEventArgs<GameMenuPoint.MenuArguments> e) =>
                {
                    string color = e.Arg.Name;
                    
                    // The key is built from the menu's controlling player, so a White pick by
                    // PlayerIndex.Two is stored as "Two-DogColor" = "White". The same key was
                    // created with a default in LoadContent.
                    int pIndex = (int)e.Arg.GameMenu.ControllingPlayer.Value;

                    _MenuSelections.StringProperties[((PlayerIndex)pIndex).ToString() + "-DogColor"] = color;
                };

                GameMenuPointGraphic titleDog = new GameMenuPointGraphic(_PlayerMenus[i],
                    "Menu//GameMenu//Title_Dog");
                _PlayerMenus[i].AddSubMenuPoint(titleDog);
                titleDog.SafeProportions = false;
                titleDog.Height = (int)(titleDog.Height * 0.3f);
                titleDog.Y = dogColorChooser.Y - 28;


                // Chassis Chooser
                GameMenuPointChooser chassisChooser = new GameMenuPointChooser(_PlayerMenus[i]);
                _PlayerMenus[i].AddSubMenuPoint(chassisChooser);
                chassisChooser.AddChooserOption("Buggy", "", "Menu//GameMenu//Buggy", "Menu//GameMenu//BuggySelected");
                chassisChooser.AddChooserOption("Chains", "", "Menu//GameMenu//Chains", "Menu//GameMenu//ChainsSelected");
                // Placed 50 pixels below the colour chooser, leaving room for the chassis title
                // drawn 28 pixels above it.
                chassisChooser.Y = 50 + dogColorChooser.Y + dogColorChooser.Height;

                chassisChooser.OnSelected += (object s, GenericEventArgs<GameMenuPoint.MenuArguments> e) =>
                {
                    string chassis = e.Arg.Name;

                    int pIndex = (int)e.Arg.GameMenu.ControllingPlayer.Value;

                    // Stored under a key such as "One-Chassis", overwriting the Buggy default.
                    _MenuSelections.StringProperties[((PlayerIndex)pIndex).ToString() + "-Chassis"] = chassis;
                };

                GameMenuPointGraphic titleChassis = new GameMenuPointGraphic(_PlayerMenus[i],
                    "Menu//GameMenu//Title_Chassis");
                _PlayerMenus[i].AddSubMenuPoint(titleChassis);
                titleChassis.SafeProportions = false;
                titleChassis.Height = (int)(titleChassis.Height * 0.3f);
                titleChassis.Y = chassisChooser.Y - 28;


                // Ready
                GameMenuPoint ready = new GameMenuPoint(_PlayerMenus[i], "",
                    "Menu//GameMenu//Ready", "Menu//GameMenu//ReadySelected", "Menu//GameMenu//ReadyActivated");
                _PlayerMenus[i].AddSubMenuPoint(ready);
                ready.Y += 40 + chassisChooser.Y + chassisChooser.Height;
                ready.OnActivated += (object s, GenericEventArgs<GameMenuPoint.MenuArguments> e) =>
                {
                    // ControllingPlayer was set when Continue showed this menu, so this is the
                    // index of the player who pressed Ready.
                    int pIndex = (int)e.Arg.GameMenu.ControllingPlayer.Value;

                    // Locking input stops a ready player from changing their picks while others
                    // are still choosing. The back handler and Enter unlock it again.
                    _PlayerMenus[pIndex].InputEnabled = false;
                    _playerSelectionStatus[pIndex] = SelectionStatus.ready;

                    // Test whether that is the last player set their options
                    bool allPlayerReady = true;
                    // Every slot is checked, so the state changes only on the last player's Ready,
                    // whatever order the players press in.
                    for (int j = 0; j < _NumberOfPlayer; j++)
                    {
                        if (_playerSelectionStatus[j] != SelectionStatus.ready)
                            allPlayerReady = false;
                    }

                    // All players are ready - Hide Menu and switch to game
                    if (allPlayerReady)
                    {
                        for (int j = 0; j < _NumberOfPlayer; j++)
                            _PlayerMenus[j].Hide();

                        // The menus are hidden before the switch, so they are already closed if
                        // this state is entered again.
                        XnInSightFramework.GameStateManager.getInstance().ActiveGameState =
                            XnInSightFramework.GameStateManager.getInstance().GamePlay;
                    }
                };
                #endregion


                #region Set positions
                // One player gets a centred menu, two get the left and right halves, and three or
                // four get quadrants with even slots on the left and slots 0–1 on top. At 1280x720
                // with two players, menu 0 sits at X = (640 - 384) / 2 = 128 and menu 1 at 128 +
                // 640 = 768.
                if (_NumberOfPlayer == 1)
                {
                    _PlayerMenus[i].X = (XnInSightGame.GetInstance().BaseWidth - _PlayerMenus[i].Width) / 2;
                    _PlayerMenus[i].Y = (XnInSightGame.GetInstance().BaseHeight - _PlayerMenus[i].Height) / 2;
                }

                if (_NumberOfPlayer == 2)
                {

                    if (i == 0)
                    {
                        _PlayerMenus[i].X = (XnInSightGame.GetInstance().BaseWidth / 2 - _PlayerMenus[i].Width) / 2;
                    }
                    if (i == 1)
                    {
                        _PlayerMenus[i].X = ((XnInSightGame.GetInstance().BaseWidth / 2 - _PlayerMenus[i].Width) / 2) + XnInSightGame.GetInstance().BaseWidth / 2;
                    }
                    _PlayerMenus[i].Y = (XnInSightGame.GetInstance().BaseHeight - _PlayerMenus[i].Height) / 2;
                }

                if (_NumberOfPlayer > 2)
                {
                    if (i == 0 || i == 2)
                    {
                        _PlayerMenus[i].X = (XnInSightGame.GetInstance().BaseWidth / 2 - _PlayerMenus[i].Width) / 2;
                    }
                    else
                    {
                        _PlayerMenus[i].X = ((XnInSightGame.GetInstance().BaseWidth / 2 - _PlayerMenus[i].Width) / 2) + XnInSightGame.GetInstance().BaseWidth / 2;
                    }

                    if (i == 0 || i == 1)
                    {
                        _PlayerMenus[i].Y = (XnInSightGame.GetInstance().BaseHeight / 2 - _PlayerMenus[i].Height) / 2;
                    }
                    else
                    {
                        // Lower-half menus repeat the top-half offset plus half the base height;
                        // at 720 high that is 27 + 360 = 387.
                        _PlayerMenus[i].Y = ((XnInSightGame.GetInstance().BaseHeight / 2 - _PlayerMenus[i].Height) / 2)
                            + XnInSightGame.GetInstance().BaseHeight / 2;
                    }
                }
            }

            // Recomputes every position on resize using the same rules as the layout above, so the
            // two blocks must be kept in step. Sizes are not recomputed, only positions.
            XnInSightGame.GetInstance().OnWindowResize += (object s, EventArgs e) =>
            {
                _FirstMenu.X = (XnInSightGame.GetInstance().BaseWidth - _FirstMenu.Width) / 2;
                _FirstMenu.Y = (XnInSightGame.GetInstance().BaseHeight - _FirstMenu.Height) / 2;

                for (int i = 0; i < _NumberOfPlayer; i++)
                {
                    if (_NumberOfPlayer == 1)
                    {
                        _PlayerMenus[i].X = (XnInSightGame.GetInstance().BaseWidth - _PlayerMenus[i].Width) / 2;
                        _PlayerMenus[i].Y = (XnInSightGame.GetInstance().BaseHeight - _PlayerMenus[i].Height) / 2;
                    }

                    if (_NumberOfPlayer == 2)
                    {

                        if (i == 0)
                        {
                            _PlayerMenus[i].X = (XnInSightGame.GetInstance().BaseWidth / 2 - _PlayerMenus[i].Width) / 2;
                        }
                        if (i == 1)
                        {
                            _PlayerMenus[i].X = ((XnInSightGame.GetInstance().BaseWidth / 2 - _PlayerMenus[i].Width) / 2) +
                                XnInSightGame.GetInstance().BaseWidth / 2;
                        }
                        _PlayerMenus[i].Y = (XnInSightGame.GetInstance().BaseHeight - _PlayerMenus[i].Height) / 2;
                    }

                    if (_NumberOfPlayer > 2)
                    {
                        if (i == 0 || i == 2)
                        {
                            _PlayerMenus[i].X = (XnInSightGame.GetInstance().BaseWidth / 2 - _PlayerMenus[i].Width) / 2;
                        }
                        else
                        {
                            _PlayerMenus[i].X = ((XnInSightGame.GetInstance().BaseWidth / 2 - _PlayerMenus[i].Width) / 2) +
                            XnInSightGame.GetInstance().BaseWidth / 2;
                        }

                        if (i == 0 || i == 1)
                        {
                            _PlayerMenus[i].Y = (XnInSightGame.GetInstance().BaseHeight / 2 - _PlayerMenus[i].Height) / 2;
                        }
                        else
                        {
                            _PlayerMenus[i].Y = ((XnInSightGame.GetInstance().BaseHeight / 2 - _PlayerMenus[i].Height) / 2)
                                + XnInSightGame.GetInstance().BaseHeight / 2;
                        }
                    }
                }
            };
            #endregion

            // Allocated after the handlers that index it are attached. Those handlers run only
            // after menus are shown, by which time the array exists.
            _playerSelectionStatus = new SelectionStatus[_NumberOfPlayer];
            for (int i = 0; i < _NumberOfPlayer; i++)
                _playerSelectionStatus[i] = SelectionStatus.none;
        }

        public override void LoadContent()
        {
            // The menus must already exist, so Initialize has to run before this.
            _FirstMenu.LoadContent();
            foreach (GameMenu menu in _PlayerMenus)
                menu.LoadContent();

            debugTextFont = XnInSightGame.GetInstance().EmbeddedContent.Load<SpriteFont>("DebugText");


            #region MenuSelectinons
            // Rebuilt with defaults that match each chooser's first option, so unchanged choosers
            // still yield a complete set. Dog and Weapon have no chooser in these menus and keep
            // their defaults.
            _MenuSelections = new MenuSelections();
            _MenuSelections.IntProperties.Add("NumberOfPlayers", _NumberOfPlayer);
            
            for (int i = 0; i < _NumberOfPlayer; i++)
            {
                _MenuSelections.StringProperties.Add(((PlayerIndex)i).ToString() + "-Chassis", "Buggy");
                _MenuSelections.StringProperties.Add(((PlayerIndex)i).ToString() + "-Dog", "Labrador");
                _MenuSelections.StringProperties.Add(((PlayerIndex)i).ToString() + "-DogColor", "Beige");
                _MenuSelections.StringProperties.Add(((PlayerIndex)i).ToString() + "-Weapon", "Cannon");
            }
            _MenuSelections.StringProperties.Add("Level", "TestLevel");
            _MenuSelections.StringProperties.Add("GameMode", "DeathMatch");
            _MenuSelections.IntProperties["WinCrit"] = 50;
            _MenuSelections.IntProperties.Add("xSize", xSize);
            _MenuSelections.IntProperties.Add("ySize", ySize);
            #endregion

            _BGImage = XnInSightGame.GetInstance().Content.Load<Texture2D>("Menu//GameMenu//menuBGLevelBlured");

            base.LoadContent();
        }

        /// <summary>
        /// Each entry resets to player one on the first menu, with all ready marks cleared and
        /// player menus unlocked, so coming back from a match starts a fresh selection.
        /// </summary>
        public override void Enter()
        {
            _FirstMenu.Show(ControlManager.getInstance().PlayerControls(PlayerIndex.One));
            for (int i = 0; i < _NumberOfPlayer; i++)
            {
                _playerSelectionStatus[i] = SelectionStatus.none;
                _PlayerMenus[i].InputEnabled = true;
            }

            base.Enter();
        }

        public override void Leave()
        {
            base.Leave();
        }

        public override void Update(float dt)
        {


            base.Update(dt);
        }

        /// <summary>
        /// Draws the background, then the menus, so the menus end up on top. The first menu and the
        /// player menus are drawn every frame and are left to decide for themselves whether they
        /// are visible.
        /// </summary>
        public override void DrawHUD(GameTime gameTime)
        {
            SpriteBatch spriteBatch = XnInSightGame.GetInstance().GlobalSpriteBatch;

            spriteBatch.Begin();

            // The background is stretched over the full window viewport rather than the base
            // resolution, and tinted to 20% brightness so the menus stand out against it.
            spriteBatch.Draw(_BGImage, new Rectangle(0, 0, XnInSightGame.GetInstance().FullWindowViewport.Width,
                XnInSightGame.GetInstance().FullWindowViewport.Height), new Color(0.2f, 0.2f, 0.2f, 1.0f));

            spriteBatch.End();
            _FirstMenu.Draw();
            foreach (GameMenu menu in _PlayerMenus)
                menu.Draw();

        }
    }
}
