/*
 * Ties one human player's controller to their tank, chase camera and aiming cursor. The
 * constructor subscribes Sniff, Aim and Fire to this player's control unit, so those run whenever
 * input arrives. Update runs once per frame and clears the two per-pass flags at its end, which
 * lets Aim and Fire act at most once between updates. Sniff mode pulls the camera in and blocks
 * firing. While sniffing, Update points an arrow on screen toward the nearest other player at
 * regular intervals. Aim casts a ray through the cursor to set the weapon target and records which
 * enemy, if any, is under it.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XnInSightFramework;

namespace TankDogs
{
    class Player
    {
        public static float CollisionRadius = 50.0f;
        public static float CollisionHeightOffset = 20.0f;
        protected Vector3 _playerPosition;
        protected Tank _tank;
        protected PlayerIndex _playerNumber;
        protected Viewport _playerScreen;
        protected ControlUnit _playerControls;
        protected ChaseCamera _inGameChaseCam;
        protected Cursor _cursor;
        protected Boolean _showCursor = true;
        /// <summary>
        /// Set by the first Aim or Fire call after an Update and cleared at the end of Update, so
        /// repeated handler calls in one pass are ignored.
        /// </summary>
        protected bool aimingTestetThisUpdatePass;
        protected bool firedTestetThisUpdatePass;
        protected RayCastResult TargetFocus;
        /// <summary>
        /// Camera offset from the tank in normal play; the sniff offset keeps the height but comes
        /// closer behind (100 instead of 350).
        /// </summary>
        protected Vector3 _CamStdOffset = new Vector3(0, 250, 350);
        protected Vector3 _CamSniffOffset = new Vector3(0, 250, 100);
        protected bool _SniffMode = false;
        protected Animated2DObject _SniffArrow;

        public event EventHandler<GenericEventArgs<bool>> OnSniff;

        private bool loaded;
        private Vector3 target;
        /// <summary>
        /// Counts toward the next arrow refresh; Update fires at 0.4, so a negative start delays
        /// the first arrow.
        /// </summary>
        private float _timeCounter = -0.5f;

        /// <summary>
        /// Player number of the other player whose tank part is under the cursor, or null when
        /// nothing or only this player's own tank is picked.
        /// </summary>
        private PlayerIndex? _pickedPlayer = null;

        public Player(PlayerIndex playerNumber, Viewport playerScreen)
        {
            _playerNumber = playerNumber;
            _playerPosition = new Vector3(0, 0, 0);
            _tank = new Tank(this);
            _playerScreen = playerScreen;
            _playerControls = ControlManager.getInstance().PlayerControls(playerNumber);
            _inGameChaseCam = new ChaseCamera(playerScreen, 45.0F, 50.0F, 3000.0F, _tank.Chassis);
            _inGameChaseCam.PositionOffset = _CamStdOffset;
            _inGameChaseCam.Position = this._playerPosition;
            _cursor = new Cursor(XnInSightGame.GetInstance().EmbeddedContent.Load<Texture2D>("cursor_cross"), _inGameChaseCam, Color.White, Vector2.Zero);
            _cursor.ColorPicked = Color.White;
            _playerControls.onLeftTrigger += new ControlUnit.onLeftTriggerHandler(Sniff);
            _playerControls.onRightThumbStick += new ControlUnit.onRightThumbStickHandler(Aim);
            _playerControls.onRightTrigger += new ControlUnit.onRightTriggerHandler(Fire);

            _SniffArrow = new Animated2DObject("Menu\\TankDogs\\Arrow");
        }

        /// <summary>
        /// The trigger value toggles the mode at 0.08 in both directions, so only a crossing of the
        /// threshold changes anything. Each switch resets the counter to -0.6, so the first arrow
        /// appears after 1.0 s of sniffing (-0.6 + 1.0 = 0.4).
        /// </summary>
        private void Sniff(Object sender, InputEventArgs ie)
        {
            if (ie.range.X > 0.08f && !_SniffMode)
            {
                _SniffMode = true;
                _timeCounter = -0.6f;
                _inGameChaseCam.PositionOffset = _CamSniffOffset;

                if (OnSniff != null)
                    OnSniff(this, new GenericEventArgs<bool>(true));
            }
            if (ie.range.X < 0.08f && _SniffMode)
            {
                _SniffMode = false;
                _timeCounter = -0.6f;
                _inGameChaseCam.PositionOffset = _CamStdOffset;

                if (OnSniff != null)
                    OnSniff(this, new GenericEventArgs<bool>(false));
            }
        }

        public void Update(float dt)
        {
            // The arrow's content and animation keys are added on the first Update rather than in
            // the constructor. The keys run from 0 to 1 over time, scaling up and fading in, then
            // out.
            if (!loaded)
            {
                _SniffArrow.LoadContent(XnInSightGame.GetInstance().Content);
                _SniffArrow.AddAnimationKey(0, 0, 0, 50, 100, new Vector4(0.4f, 0.4f, 0.4f, 0));
                _SniffArrow.AddAnimationKey(0.2f, 0, 0, 75, 150, new Vector4(0.8f, 0.8f, 0.8f, 0.5f));
                _SniffArrow.AddAnimationKey(1, 0, 0, 150, 300, new Vector4(0.3f, 0.3f, 0.3f, 0));
                loaded = true;
            }
            _SniffArrow.Update(dt);

            // The arrow needs at least one other player; with a single player the nearest search
            // would find nobody.
            if (_SniffMode && ((TDGamePlayState)GameStateManager.getInstance().ActiveGameState).Players.Length > 1)
            {
                _timeCounter += dt;
                if (_timeCounter >= 0.4f)
                {
                    // The counter resets to 0, so after the first arrow the next ones follow every
                    // 0.4 s.
                    _timeCounter = 0;
                    Vector3 closestPlayerPosition = new Vector3();
                    float closestDistance = float.MaxValue;
                    foreach (Player p in ((TDGamePlayState)GameStateManager.getInstance().ActiveGameState).Players)
                    {
                        if (p.PlayerNumber != this.PlayerNumber)
                        {
                            float dist = Vector3.Distance(this._playerPosition, p.PlayerPosition);
                            if (dist < closestDistance)
                            {
                                closestDistance = dist;
                                closestPlayerPosition = p.PlayerPosition;
                            }
                        }
                    }

                    // Both positions go through the camera's view and projection matrices, and
                    // only their X and Y are compared to get an on-screen direction.
                    Vector3 playerProj = this._playerPosition;
                    playerProj = Vector3.Transform(playerProj, this._inGameChaseCam.ViewMatrix);
                    playerProj = Vector3.Transform(playerProj, this._inGameChaseCam.ProjectionMatrix);

                    Vector3 closestPlayerProj = closestPlayerPosition;
                    closestPlayerProj = Vector3.Transform(closestPlayerProj, this._inGameChaseCam.ViewMatrix);
                    closestPlayerProj = Vector3.Transform(closestPlayerProj, this._inGameChaseCam.ProjectionMatrix);
                    Vector2 playerToOtherPlayer = new Vector2(closestPlayerProj.X - playerProj.X, closestPlayerProj.Y - playerProj.Y);
                    playerToOtherPlayer.Normalize();
                    // The angle is measured from straight up on screen: a direction of (0, 1)
                    // gives 0 and (1, 0) gives π/2.
                    float angle = (float)(Math.PI * 0.5f - Math.Atan2(playerToOtherPlayer.Y, playerToOtherPlayer.X));

                    // The arrow scale is the smaller of width/100 and height/200. A 1280×720
                    // viewport gives min(12.8, 3.6) = 3.6, so split screens shrink it with the
                    // smaller dimension.
                    float width = PlayerScreen.Width / 100.0f;
                    float height = PlayerScreen.Height / 200.0f;
                    _SniffArrow.Play(PlayerScreen.X + PlayerScreen.Width / 2, PlayerScreen.Y + PlayerScreen.Height / 2, Math.Min(width, height), angle);
                }
            }

            _cursor.Update(dt);
            _tank.Update(dt);
            _inGameChaseCam.Update(dt);
            // These reset after all updates, so the next round of input can aim and fire once
            // again.
            this.aimingTestetThisUpdatePass = false;
            this.firedTestetThisUpdatePass = false;
        }

        public void Spawn(SpawnPoint Sp)
        {
            this._playerPosition = Sp.Position;
            this._inGameChaseCam.Position = this._playerPosition;
            this._tank.Spawn(Sp);
        }

        public void Kill()
        {
            this._tank.Kill();
        }

        public void Draw(AbstractCamera cam)
        {
            this._tank.Draw(cam);
            if (XnInSightGame.GetInstance().DebugFlag)
            {
                DebugDraw.DrawLine(cam, this._tank.Weapon.FirePosition, this._tank.Weapon.Target, Color.White.ToVector4());
                if (TargetFocus != null)
                {
                    DebugDraw.DrawTriangle(cam, this.TargetFocus.PickedTriangle[0], this.TargetFocus.PickedTriangle[1], this.TargetFocus.PickedTriangle[2], Color.Red.ToVector4());
                }
            }
        }

        public void DrawHud()
        {
            if (_SniffMode)
            {
                _SniffArrow.Draw();
            }

            if (this._showCursor)
            {
                this._cursor.Draw();
            }
        }

        /// <summary>
        /// The aiming flag is set right away, so later calls in the same pass do nothing even if
        /// this one moves no cursor.
        /// </summary>
        protected void Aim(Object sender, InputEventArgs ie)
        {
            // Check if the game is not paused --> then no aiming
            if (((TDGamePlayState)GameStateManager.getInstance().GamePlay).Pause)
            {
                return;
            }
            if (!this.aimingTestetThisUpdatePass)
            {
                this.aimingTestetThisUpdatePass = true;
                if (((ControlUnit)sender).InputType == ControlUnit.ControlType.GamePad)
                {
                    // Stick values from -1 to 1 map across the viewport. X = -1 gives 0 and X = 1
                    // gives the full width. Y is flipped because stick up is positive while screen
                    // Y grows downward.
                    float cursorScreenPositionX = this._playerScreen.Width * 0.5f * (1 + ie.range.X);
                    float cursorScreenPositionY = this._playerScreen.Height * 0.5f * (1 - ie.range.Y);
                    this._cursor.ViewportPosition = new Vector2(cursorScreenPositionX, cursorScreenPositionY);
                }
                else if (((ControlUnit)sender).InputType == ControlUnit.ControlType.KeysAndMouse)
                {
                    MouseState ms = Mouse.GetState();
                    // The mouse moves this cursor only while strictly inside this player's
                    // viewport, so in split screen it does not steer another player's cursor.
                    if (ms.X > this._playerScreen.X && ms.X < this._playerScreen.X + this._playerScreen.Width && ms.Y > this._playerScreen.Y && ms.Y < this._playerScreen.Y + this._playerScreen.Height)
                    {
                        this._cursor.WindowPosition = new Vector2(ms.X, ms.Y);
                    }
                }

                // Picking is redone every pass, and the picked player is cleared first so a stale
                // enemy is not kept when the cursor leaves it.
                this.TargetFocus = RayCasting.Pick(PhysicManagement.GetInstance().PickableObjects, this._inGameChaseCam, this._cursor, TestCorrectness.Triangle);
                this._pickedPlayer = null;
                if (this.TargetFocus != null)
                {
                    this._tank.Weapon.Target = this.TargetFocus.pickedPosition;

                    //if landscape then move target by its height so aim is not at ground level
                    if (TargetFocus.PickedMeshName == "Landscape")
                    {
                        // The target is lifted by 40% of this tank's bounding-box height. For a
                        // box 50 units tall the aim point rises 20 units above the ground hit.
                        this._tank.Weapon.Target = this._tank.Weapon.Target + new Vector3(0.0f,0.4f,0.0f) * 
                            (_tank.BoundingVolume.TopLevelBox.Max.Y - _tank.BoundingVolume.TopLevelBox.Min.Y);
                    }
                    else if (TargetFocus.BoundingVolume is XnIBoundingModel)
                    {
                        XnIBoundingModel xnIModel = (XnIBoundingModel)TargetFocus.BoundingVolume;
                        Player p = null;
                        // Any of the three tank parts leads back to its owning player; hits on
                        // one's own tank are not recorded as a picked player.
                        if (xnIModel.BaseEntity is Chassis)
                        {
                            p = ((Chassis)xnIModel.BaseEntity).Tank.Owner;
                        }
                        else if(xnIModel.BaseEntity is Dog)
                        {
                            p = ((Dog)xnIModel.BaseEntity).Tank.Owner;
                        }
                        else if (xnIModel.BaseEntity is Weapon)
                        {
                            p = ((Weapon)xnIModel.BaseEntity).Tank.Owner;
                        }

                        if (p != null && p != this)
                        {
                            this._pickedPlayer = p.PlayerNumber;
                        }
                    }
                }
                else
                {
                    float t = 0;
                    this.target = new Vector3();
                    Vector3 barycentricUVW = new Vector3();
                    // With nothing picked, the aim ray is intersected with a plane through the
                    // muzzle whose normal is the chassis up vector, so the shot stays roughly
                    // level with the tank.
                    bool success = RayCasting.PlaneIntersection(this._cursor.AimingRay, this._tank.Weapon.FirePosition, this._tank.Chassis.WorldMatrix.Up, out t, out this.target, out barycentricUVW);
                    // If there is no hit, or it lies at the ray origin, the target is placed 5000
                    // units along the aiming ray.
                    if (!success || t == 0)
                    {
                        this._tank.Weapon.Target = this._cursor.AimingRay.Position + this._cursor.AimingRay.Direction * 5000.0f;
                    }
                    else
                    {
                        this._tank.Weapon.Target = this.target;
                    }
                }
            }
        }


        protected void Fire(Object sender, InputEventArgs ie)
        {
            // Check if we already fired this pass
            // avoid two shots due to the testing of thumbstick and trigger both
            if (this.firedTestetThisUpdatePass)
            {
                return;
            }

            // Sniff mode returns before the flag is set, so leaving sniff mode in the same pass
            // still lets a shot through.
            if (_SniffMode)
            {
                return;
            }

            // The flag is set before the pause and alive checks, so a press while paused or dead
            // still uses up this pass.
            this.firedTestetThisUpdatePass = true;

            // Check if the game is not paused
            if (((TDGamePlayState)GameStateManager.getInstance().GamePlay).Pause)
            {
                return;
            }

            if (!this._tank.IsAlive)
            {
                return;
            }

            this._tank.Weapon.Fire();
        }

        public PlayerIndex PlayerNumber
        {
            get
            {
                return this._playerNumber;
            }
        }

        public Vector3 PlayerPosition
        {
            get
            {
                return this._playerPosition;
            }
            set
            {
                this._playerPosition = value;
            }
        }

        public Tank PlayerTank
        {
            get
            {
                return this._tank;
            }
            set
            {
                this._tank = value;
            }
        }

        public AbstractCamera _CamToRender
        {
            get
            {
                return this._inGameChaseCam;
            }
        }

        public Viewport PlayerScreen
        {
            get { return _playerScreen; }
            // The camera's viewport is updated together with the player's screen, so the
            // projection and cursor mapping keep matching the new area.
            set { _playerScreen = value; _inGameChaseCam.Viewport = _playerScreen; }
        }

        public bool IsSniffing
        {
            get
            {
                return _SniffMode;
            }
        }

        /// <summary>
        /// Divides the camera-to-player distance by the span between the near and far planes (3000
        /// - 50 = 2950 as built). A distance of 430 gives about 0.146.
        /// </summary>
        public float RelativeCamDistance
        {
            get
            {
                //get cam distance relative to distance set at maximum
                float lengthFromTargetToCam = Vector3.Distance(_inGameChaseCam.Position, _playerPosition);
                float maxLength = _inGameChaseCam.FarPlaneDistance - _inGameChaseCam.NearPlaneDistance;
                return lengthFromTargetToCam / maxLength;
            }
        }

        public PlayerIndex? PickedPlayer
        {
            get { return _pickedPlayer; }
        }
    }
}
