/*
 * Turns either a polled gamepad or keyboard-and-mouse events into one set of gamepad-style events,
 * each carrying a player index, an InputState and a Vector2. In keyboard-and-mouse mode the
 * constructor hooks the shared InputSystem's keyboard and mouse events. Key and button handlers
 * forward those events at once, while direction keys for the stick the mouse is not driving only
 * add into secondStickDir. Update must then run once per frame: it raises one normalized stick
 * event from that sum and clears it. In gamepad mode Update instead polls the pad and derives
 * Pressed, Held and Released by comparing with the snapshot kept from the previous call. The
 * parameterless constructor yields a unit that raises nothing.
 */
using System;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;


namespace XnInSightFramework
{
    public class ControlUnit
    {
        /// <summary>
        /// Chooses the branch Update takes: GamePad polls the pad, while KeysAndMouse and Dummie
        /// both run the key-stick branch, which raises nothing for Dummie because its sum stays
        /// zero.
        /// </summary>
        public enum ControlType
        {
            GamePad, KeysAndMouse, Dummie
        }

        /// <summary>
        /// Names the stick the mouse position currently drives; the second-stick keys feed the
        /// other one. Gamepad units set None, and UpdateGamePad never consults it.
        /// </summary>
        public enum MouseToThumbStick { LeftThumbStick, RightThumbStick, None }

        /// <summary>
        /// Assigned only in the constructors, so a unit's mode is fixed once built.
        /// </summary>
        private ControlType type;
        /// <summary>
        /// Keyboard bindings for each gamepad control, compared against incoming keys in
        /// OnKeyboardEvents. In gamepad mode all of them are Keys.None (0) and no keyboard events
        /// are received at all.
        /// </summary>
        private Keys left;
        private Keys right;
        private Keys up;
        private Keys down;

        private Keys A;
        private Keys B;
        private Keys X;
        private Keys Y;

        private Keys LB;
        private Keys RB;

        private Keys Start;
        private Keys Back;

        private Keys LeftStickButton;
        private Keys RightStickButton;

        private Keys Big;

        /// <summary>
        /// Triggers get keys here and mouse buttons in OnMouseEvents, so either source raises the
        /// same trigger event.
        /// </summary>
        private Keys LeftTrigger;
        private Keys RightTrigger;

        /// <summary>
        /// Keys that emulate the stick the mouse is not driving; their events are summed into
        /// secondStickDir rather than forwarded one by one.
        /// </summary>
        private Keys secondStickUp;
        private Keys secondStickDown;
        private Keys secondStickLeft;
        private Keys secondStickRight;
        /// <summary>
        /// Sum of unit steps from second-stick keys since the last Update, e.g. Up then Right gives
        /// (1,1). Update normalizes it, raises it, and resets it to zero.
        /// </summary>
        private Vector2 secondStickDir;

        /// <summary>
        /// Flipped by a middle mouse button release; it also decides which stick the direction keys
        /// feed.
        /// </summary>
        private MouseToThumbStick activeThumb;

        /// <summary>
        /// Shared singleton; only the keyboard-and-mouse constructor subscribes to it, and the
        /// dummy constructor leaves it null.
        /// </summary>
        private InputSystem inputSystem;
        private bool isDummie;
        /// <summary>
        /// Put into every raised event. In gamepad mode it also selects which pad is polled; dummy
        /// units keep the enum's default value.
        /// </summary>
        private PlayerIndex gamepadNumber;
        /// <summary>
        /// Pad snapshot from the previous poll; every edge check in UpdateGamePad compares the new
        /// state against it.
        /// </summary>
        private GamePadState recent;
        private Vector2 _leftCurser;
        private Vector2 _rightCurser;

        #region default

        /// <summary>
        /// Every event below has the same (sender, InputEventArgs) shape. Handlers always receive
        /// this ControlUnit as sender, never the InputSystem or the pad, and must read the state in
        /// ie to tell a press from a hold or a release.
        /// </summary>
        public delegate void onLeftHandler(object sender, InputEventArgs ie);

        public event onLeftHandler onLeft;

        public delegate void onRightHandler(object sender, InputEventArgs ie);

        public event onRightHandler onRight;

        public delegate void onUpHandler(object sender, InputEventArgs ie);

        public event onUpHandler onUp;

        public delegate void onDownHandler(object sender, InputEventArgs ie);

        public event onDownHandler onDown;

        public delegate void onAHandler(object sender, InputEventArgs ie);

        public event onAHandler onA;

        public delegate void onBHandler(object sender, InputEventArgs ie);

        public event onBHandler onB;

        public delegate void onXHandler(object sender, InputEventArgs ie);

        public event onXHandler onX;

        public delegate void onYHandler(object sender, InputEventArgs ie);

        public event onYHandler onY;

        public delegate void onLBHandler(object sender, InputEventArgs ie);

        public event onLBHandler onLB;


        public delegate void onRBHandler(object sender, InputEventArgs ie);

        public event onRBHandler onRB;


        public delegate void onStartHandler(object sender, InputEventArgs ie);

        public event onStartHandler onStart;


        public delegate void onBackHandler(object sender, InputEventArgs ie);

        public event onBackHandler onBack;


        public delegate void onLeftStickButtonHandler(object sender, InputEventArgs ie);

        public event onLeftStickButtonHandler onLeftStickButton;


        public delegate void onRightStickButtonHandler(object sender, InputEventArgs ie);

        public event onRightStickButtonHandler onRightStickButton;


        public delegate void onBigHandler(object sender, InputEventArgs ie);

        public event onBigHandler onBig;


        public delegate void onLeftTriggerHandler(object sender, InputEventArgs ie);

        public event onLeftTriggerHandler onLeftTrigger;


        public delegate void onRightTriggerHandler(object sender, InputEventArgs ie);

        public event onRightTriggerHandler onRightTrigger;


        public delegate void onLeftThumbStickHandler(object sender, InputEventArgs ie);

        public event onLeftThumbStickHandler onLeftThumbStick;


        public delegate void onRightThumbStickHandler(object sender, InputEventArgs ie);

        public event onRightThumbStickHandler onRightThumbStick;
        #endregion

        /// <summary>
        /// Builds a keyboard-and-mouse unit. The mouse starts on the right stick, so the
        /// second-stick keys start out driving the left stick. The player index only labels events
        /// here; no pad is read.
        /// </summary>
        public ControlUnit(PlayerIndex gamepadNumberToMapOn,
                    Keys left, Keys right, Keys up, Keys down,
                    Keys A, Keys B, Keys X, Keys Y,
                   Keys LB, Keys RB, Keys Start, Keys Back,
                    Keys LeftStickButton, Keys RightStickButton, Keys Big,
                    Keys LeftTrigger, Keys RightTrigger,
                    Keys secondStickLeft, Keys secondStickRight, Keys secondStickUp, Keys secondStickDown)
        {
            this.type = ControlType.KeysAndMouse;
            this.activeThumb = MouseToThumbStick.RightThumbStick;
            this.gamepadNumber = gamepadNumberToMapOn;

            // The singleton is fetched first but the handlers are attached only at the end, after
            // every binding and vector field has been set.
            inputSystem = InputSystem.getInstance();

            this.left = left;
            this.right = right;
            this.up = up;
            this.down = down;
            this.A = A;
            this.B = B;
            this.X = X;
            this.Y = Y;
            this.LB = LB;
            this.RB = RB;
            this.Start = Start;
            this.Back = Back;

            this.LeftStickButton = LeftStickButton;
            this.RightStickButton = RightStickButton;

            this.Big = Big;
            this.LeftTrigger = LeftTrigger;
            this.RightTrigger = RightTrigger;
            this.secondStickLeft = secondStickLeft;
            this.secondStickRight = secondStickRight;
            this.secondStickUp = secondStickUp;
            this.secondStickDown = secondStickDown;
            this._leftCurser = Vector2.Zero;
            this._rightCurser = Vector2.Zero;
            this.secondStickDir = Vector2.Zero;
            // From here on key and mouse input arrives through OnKeyboardEvents and OnMouseEvents
            // whenever InputSystem raises it, independent of Update; only the key-driven stick
            // waits for Update.
            inputSystem.KeyBoardEvent += new InputSystem.KeyBoardHandler(this.OnKeyboardEvents);
            inputSystem.MouseEvent += new InputSystem.MouseHandler(this.OnMouseEvents);
        }

        /// <summary>
        /// Builds a unit that polls the given pad in Update; it attaches no InputSystem handlers,
        /// so keyboard and mouse input never reach it.
        /// </summary>
        public ControlUnit(PlayerIndex gamepadNumber)
        {
            this.type = ControlType.GamePad;
            this.activeThumb = MouseToThumbStick.None;
            inputSystem = InputSystem.getInstance();

            this.gamepadNumber = gamepadNumber;
            // Seeding recent means a button already held when the unit is built reports Held on
            // the first Update, not a fresh Pressed, since the comparison is against a real
            // snapshot instead of an all-released default state.
            recent = GamePad.GetState(gamepadNumber, GamePadDeadZone.Circular);

            // Keys are zeroed to Keys.None only to give the fields a value; gamepad mode never
            // compares against them.
            this.left = this.right = this.up = this.down = 0;
            this.A = this.B = this.X = this.Y = 0;
            this.LB = this.RB = this.Start = this.Back = 0;

            this.LeftStickButton = this.RightStickButton = this.Big = 0;

            this.LeftTrigger = this.RightTrigger = 0;
            
            this.secondStickLeft = this.secondStickRight = this.secondStickUp = this.secondStickDown = 0;
            this._leftCurser = Vector2.Zero;
            this._rightCurser = Vector2.Zero;
            this.secondStickDir = Vector2.Zero;
        }

        /// <summary>
        /// Placeholder unit: no subscriptions, no pad and no bindings. Fields not set here keep
        /// their defaults, including activeThumb as LeftThumbStick, the enum's first value, and
        /// secondStickDir as zero, so Update raises nothing.
        /// </summary>
        public ControlUnit()
        {
            this.isDummie = true;
            this.type = ControlType.Dummie;
        }

        /// <summary>
        /// Call once per frame after that frame's input events have been delivered, because the
        /// key-driven stick only reaches subscribers here and its sum is cleared afterwards.
        /// </summary>
        public void Update(float dt)
        {
            // The gamepad branch returns early; its frame state lives in recent, not in
            // secondStickDir.
            if (type == ControlType.GamePad)
            {
                UpdateGamePad();
                return;
            }
            else
            {
                // A zero sum means no direction key arrived or opposite keys cancelled, e.g. Left
                // and Right give (-1,0)+(1,0)=(0,0); then no stick event is raised this frame.
                if (!secondStickDir.Equals(Vector2.Zero))
                {
                    // Normalize gives length 1 however many events were summed: (1,1) becomes
                    // about (0.707,0.707) and (0,3) from three Up events becomes (0,1). The event
                    // is always reported as Held; key-driven sticks never produce Pressed or
                    // Released.
                    secondStickDir.Normalize();
                    // The keys drive the stick the mouse does not, so LeftThumbStick here raises
                    // the right-stick event.
                    // A toggle since the keys were gathered may name a stick with no handler.
                    if (activeThumb == MouseToThumbStick.LeftThumbStick)
                    {
                        if (onRightThumbStick != null)
                            onRightThumbStick(this, new InputEventArgs(gamepadNumber, InputState.Held, secondStickDir));
                    }
                    else
                    {
                        // Reached when activeThumb is RightThumbStick or None, so the left stick
                        // receives the key direction.
                        if (onLeftThumbStick != null)
                            onLeftThumbStick(this, new InputEventArgs(gamepadNumber, InputState.Held, secondStickDir));
                    }
                    

                }
            }
            // Cleared each frame, so the stick keeps moving only while direction keys keep
            // producing events; how often they do depends on InputSystem.
            secondStickDir = Vector2.Zero;
        }

        #region Events handlen Keyboard+Maus
        /// <summary>
        /// Forwards one low-level key event to every binding it matches, with ie.state and ie.range
        /// passed through and the sender replaced by this unit. Each check is independent, so a key
        /// bound to two controls raises both events in the order written. Bindings without
        /// subscribers raise nothing.
        /// </summary>
        private void OnKeyboardEvents(object sender, LowInputEventArgs ie)
        {
            if (onLeft != null && ie.pressedKey == this.left)
            {
                // range comes straight from the low-level event, so what it holds for a key is
                // whatever InputSystem puts there.
                onLeft(this, new InputEventArgs(gamepadNumber, ie.state, ie.range));
            }
            if (onRight != null && ie.pressedKey == this.right)
            {
                onRight(this, new InputEventArgs(gamepadNumber, ie.state, ie.range));
            }
            if (onUp != null && ie.pressedKey == this.up)
            {
                onUp(this, new InputEventArgs(gamepadNumber, ie.state, ie.range));
            }
            if (onDown != null && ie.pressedKey == this.down)
            {
                onDown(this, new InputEventArgs(gamepadNumber, ie.state, ie.range));
            }
            if (onA != null && ie.pressedKey == this.A)
            {
                onA(this, new InputEventArgs(gamepadNumber, ie.state, ie.range));
            }
            if (onB != null && ie.pressedKey == this.B)
            {
                onB(this, new InputEventArgs(gamepadNumber, ie.state, ie.range));
            }
            if (onX != null && ie.pressedKey == this.X)
            {
                onX(this, new InputEventArgs(gamepadNumber, ie.state, ie.range));
            }
            if (onY != null && ie.pressedKey == this.Y)
            {
                onY(this, new InputEventArgs(gamepadNumber, ie.state, ie.range));
            }
            if (onLB != null && ie.pressedKey == this.LB)
            {
                onLB(this, new InputEventArgs(gamepadNumber, ie.state, ie.range));
            }
            if (onRB != null && ie.pressedKey == this.RB)
            {
                onRB(this, new InputEventArgs(gamepadNumber, ie.state, ie.range));
            }            
            if (onStart != null && ie.pressedKey == this.Start)
            {
                onStart(this, new InputEventArgs(gamepadNumber, ie.state, ie.range));
            }
            if (onBack != null && ie.pressedKey == this.Back)
            {
                onBack(this, new InputEventArgs(gamepadNumber, ie.state, ie.range));
            }
            if (onLeftStickButton != null && ie.pressedKey == this.LeftStickButton)
            {
                onLeftStickButton(this, new InputEventArgs(gamepadNumber, ie.state, ie.range));
            }
            if (onRightStickButton != null && ie.pressedKey == this.RightStickButton)
            {
                onRightStickButton(this, new InputEventArgs(gamepadNumber, ie.state, ie.range));
            }
            if (onBig != null && ie.pressedKey == this.Big)
            {
                onBig(this, new InputEventArgs(gamepadNumber, ie.state, ie.range));
            }
            if (onLeftTrigger != null && ie.pressedKey == this.LeftTrigger)
            {
                onLeftTrigger(this, new InputEventArgs(gamepadNumber, ie.state, ie.range));
            }
            if (onRightTrigger != null && ie.pressedKey == this.RightTrigger)
            {
                onRightTrigger(this, new InputEventArgs(gamepadNumber, ie.state, ie.range));
            }
            // Direction keys feed the stick opposite to the mouse's, and only while that stick has
            // a subscriber; otherwise the key is dropped, not stored. Every event for these keys
            // adds a step whatever ie.state is, so several events before the next Update push that
            // axis several times, which Update's normalization flattens to a unit vector.
            if (onLeftThumbStick != null && activeThumb == MouseToThumbStick.RightThumbStick)
            {
                if (ie.pressedKey == this.secondStickLeft)
                {
                    this.secondStickDir = this.secondStickDir + new Vector2(-1, 0);
                }
                if (ie.pressedKey == this.secondStickRight)
                {
                    this.secondStickDir = this.secondStickDir + new Vector2(1, 0);
                }
                if (ie.pressedKey == this.secondStickUp)
                {
                    // Up is +Y and Down is -Y, matching gamepad stick axes rather than screen
                    // coordinates.
                    this.secondStickDir = this.secondStickDir + new Vector2(0, 1);
                }
                if (ie.pressedKey == this.secondStickDown)
                {
                    this.secondStickDir = this.secondStickDir + new Vector2(0, -1);
                }
            }
            // Mirror of the block above for when the mouse drives the left stick. The two
            // conditions exclude each other through activeThumb, so a key is summed at most once
            // per event, and with activeThumb None neither block runs.
            if (onRightThumbStick != null && activeThumb == MouseToThumbStick.LeftThumbStick)
            {
                
                if (ie.pressedKey == this.secondStickLeft)
                {
                    this.secondStickDir = this.secondStickDir + new Vector2(-1, 0);
                }
                if (ie.pressedKey == this.secondStickRight)
                {
                    this.secondStickDir = this.secondStickDir + new Vector2(1, 0);
                }
                if (ie.pressedKey == this.secondStickUp)
                {
                    this.secondStickDir = this.secondStickDir + new Vector2(0, 1);
                }
                if (ie.pressedKey == this.secondStickDown)
                {
                    this.secondStickDir = this.secondStickDir + new Vector2(0, -1);
                }
            }

        }

        /// <summary>
        /// Maps mouse input onto gamepad controls: left and right buttons to the triggers, the two
        /// extra buttons to A and B, the pointer position to whichever stick activeThumb names, and
        /// the middle button to switching that choice. State and range pass through unchanged.
        /// </summary>
        private void OnMouseEvents(object sender, LowInputEventArgs ie)
        {

            if (onLeftTrigger != null && ie.pressedButton == LowInputEventArgs.InputButtons.MouseLeftButton)
            {
                onLeftTrigger(this, new InputEventArgs(gamepadNumber, ie.state, ie.range));
            }
            // Acts only on the Released state, so a click flips the stick once instead of on every
            // Pressed or Held event, and it runs whether or not anyone subscribes. From None it
            // goes to LeftThumbStick, since only LeftThumbStick flips to RightThumbStick.
            if(ie.pressedButton == LowInputEventArgs.InputButtons.MouseMiddleButton && ie.state == InputState.Released)
            {
                if (activeThumb == MouseToThumbStick.LeftThumbStick)
                    activeThumb = MouseToThumbStick.RightThumbStick;
                else
                    activeThumb = MouseToThumbStick.LeftThumbStick;
            }
            if (onRightTrigger != null && ie.pressedButton == LowInputEventArgs.InputButtons.MouseRightButton)
            {
                onRightTrigger(this, new InputEventArgs(gamepadNumber, ie.state, ie.range));
            }
            // A and B also keep their key bindings, so a key or a mouse button raises the same
            // event.
            if (onA != null && ie.pressedButton == LowInputEventArgs.InputButtons.MouseXButton1)
            {
                onA(this, new InputEventArgs(gamepadNumber, ie.state, ie.range));
            }
            if (onB != null && ie.pressedButton == LowInputEventArgs.InputButtons.MouseXButton2)
            {
                onB(this, new InputEventArgs(gamepadNumber, ie.state, ie.range));
            }
            // The pointer position goes out exactly as it arrives in ie.range, without the
            // clamping recalculateThumbPosition applies to pad sticks, so its scale is whatever
            // InputSystem reports.
            if (activeThumb == MouseToThumbStick.RightThumbStick)
            {
                if (onRightThumbStick != null &&  ie.pressedButton == LowInputEventArgs.InputButtons.MousePosition)
                {
                    onRightThumbStick(this, new InputEventArgs(gamepadNumber, ie.state, ie.range));
                }
            }
            else
            {
                if (onLeftThumbStick != null && ie.pressedButton == LowInputEventArgs.InputButtons.MousePosition)
                {
                    onLeftThumbStick(this, new InputEventArgs(gamepadNumber, ie.state, ie.range));
                }
            }
        }
        #endregion 

        /// <summary>
        /// Polls the pad once and compares each control with recent. For a digital control,
        /// Released then Pressed raises Pressed and Pressed twice raises Held, both with vector
        /// (1,0); Pressed then Released raises Released with (0,0). Controls without subscribers
        /// are skipped, yet recent is still replaced at the end, so a handler attached while a
        /// button is down first sees Held, never Pressed.
        /// </summary>
        private void UpdateGamePad()
        {
            // Read with no dead zone, so any non-zero stick or trigger reading counts as use in
            // the checks below.
            GamePadState current = GamePad.GetState(gamepadNumber, GamePadDeadZone.None);


            // The first block raises Pressed or Held and the second, checked separately, raises
            // Released. Both can never fire in one call, since the first needs current Pressed and
            // the second current Released.
            if (onUp != null)
            {
                if (current.DPad.Up == ButtonState.Pressed)
                {
                    if (recent.DPad.Up == ButtonState.Released)
                    {
                        onUp(this, new InputEventArgs(gamepadNumber, InputState.Pressed, new Vector2(1, 0)));
                    }
                    else
                    {
                        onUp(this, new InputEventArgs(gamepadNumber, InputState.Held, new Vector2(1, 0)));
                    }
                }
                if (recent.DPad.Up == ButtonState.Pressed)
                {
                    if (current.DPad.Up == ButtonState.Released)
                    {
                        onUp(this, new InputEventArgs(gamepadNumber, InputState.Released, new Vector2(0, 0)));
                    }
                }
            }

            if (onDown != null)
            {
                if (current.DPad.Down == ButtonState.Pressed)
                {
                    if (recent.DPad.Down == ButtonState.Released)
                    {
                        onDown(this, new InputEventArgs(gamepadNumber, InputState.Pressed, new Vector2(1, 0)));
                    }
                    else
                    {
                        onDown(this, new InputEventArgs(gamepadNumber, InputState.Held, new Vector2(1, 0)));
                    }
                }
                if (recent.DPad.Down == ButtonState.Pressed)
                {
                    if (current.DPad.Down == ButtonState.Released)
                    {
                        onDown(this, new InputEventArgs(gamepadNumber, InputState.Released, new Vector2(0, 0)));
                    }
                }

            }
            if (onLeft != null)
            {
                if (current.DPad.Left == ButtonState.Pressed)
                {
                    if (recent.DPad.Left == ButtonState.Released)
                    {
                        onLeft(this, new InputEventArgs(gamepadNumber, InputState.Pressed, new Vector2(1, 0)));
                    }
                    else
                    {
                        onLeft(this, new InputEventArgs(gamepadNumber, InputState.Held, new Vector2(1, 0)));
                    }
                }
                if (recent.DPad.Left == ButtonState.Pressed)
                {
                    if (current.DPad.Left == ButtonState.Released)
                    {
                        onLeft(this, new InputEventArgs(gamepadNumber, InputState.Released, new Vector2(0, 0)));
                    }
                }
            }
            if (onRight != null)
            {
                if (current.DPad.Right == ButtonState.Pressed)
                {
                    if (recent.DPad.Right == ButtonState.Released)
                    {
                        onRight(this, new InputEventArgs(gamepadNumber, InputState.Pressed, new Vector2(1, 0)));
                    }
                    else
                    {
                        onRight(this, new InputEventArgs(gamepadNumber, InputState.Held, new Vector2(1, 0)));
                    }
                }
                if (recent.DPad.Right == ButtonState.Pressed)
                {
                    if (current.DPad.Right == ButtonState.Released)
                    {
                        onRight(this, new InputEventArgs(gamepadNumber, InputState.Released, new Vector2(0, 0)));
                    }
                }
            }
            // Face buttons, shoulders, Start, Back, stick clicks and the big button repeat the
            // D-pad pattern, each reading its own field of Buttons.
            if (onX != null)
            {
                if (current.Buttons.X == ButtonState.Pressed)
                {
                    if (recent.Buttons.X == ButtonState.Released)
                    {
                        onX(this, new InputEventArgs(gamepadNumber, InputState.Pressed, new Vector2(1, 0)));
                    }
                    else
                    {
                        onX(this, new InputEventArgs(gamepadNumber, InputState.Held, new Vector2(1, 0)));
                    }
                }
                if (recent.Buttons.X == ButtonState.Pressed)
                {
                    if (current.Buttons.X == ButtonState.Released)
                    {
                        onX(this, new InputEventArgs(gamepadNumber, InputState.Released, new Vector2(0, 0)));
                    }
                }
            }
            if (onY != null)
            {
                if (current.Buttons.Y == ButtonState.Pressed)
                {
                    if (recent.Buttons.Y == ButtonState.Released)
                    {
                        onY(this, new InputEventArgs(gamepadNumber, InputState.Pressed, new Vector2(1, 0)));
                    }
                    else
                    {
                        onY(this, new InputEventArgs(gamepadNumber, InputState.Held, new Vector2(1, 0)));
                    }
                }
                if (recent.Buttons.Y == ButtonState.Pressed)
                {
                    if (current.Buttons.Y == ButtonState.Released)
                    {
                        onY(this, new InputEventArgs(gamepadNumber, InputState.Released, new Vector2(0, 0)));
                    }
                }
            }
            if (onA != null)
            {
                if (current.Buttons.A == ButtonState.Pressed)
                {
                    if (recent.Buttons.A == ButtonState.Released)
                    {
                        onA(this, new InputEventArgs(gamepadNumber, InputState.Pressed, new Vector2(1, 0)));
                    }
                    else
                    {
                        onA(this, new InputEventArgs(gamepadNumber, InputState.Held, new Vector2(1, 0)));
                    }
                }
                if (recent.Buttons.A == ButtonState.Pressed)
                {
                    if (current.Buttons.A == ButtonState.Released)
                    {
                        onA(this, new InputEventArgs(gamepadNumber, InputState.Released, new Vector2(0, 0)));
                    }
                }
            }
            if (onB != null)
            {
                if (current.Buttons.B == ButtonState.Pressed)
                {
                    if (recent.Buttons.B == ButtonState.Released)
                    {
                        onB(this, new InputEventArgs(gamepadNumber, InputState.Pressed, new Vector2(1, 0)));
                    }
                    else
                    {
                        onB(this, new InputEventArgs(gamepadNumber, InputState.Held, new Vector2(1, 0)));
                    }
                }
                if (recent.Buttons.B == ButtonState.Pressed)
                {
                    if (current.Buttons.B == ButtonState.Released)
                    {
                        onB(this, new InputEventArgs(gamepadNumber, InputState.Released, new Vector2(0, 0)));
                    }
                }
            }
            if (onLB != null)
            {
                if (current.Buttons.LeftShoulder == ButtonState.Pressed)
                {
                    if (recent.Buttons.LeftShoulder == ButtonState.Released)
                    {
                        onLB(this, new InputEventArgs(gamepadNumber, InputState.Pressed, new Vector2(1, 0)));
                    }
                    else
                    {
                        onLB(this, new InputEventArgs(gamepadNumber, InputState.Held, new Vector2(1, 0)));
                    }
                }
                if (recent.Buttons.LeftShoulder == ButtonState.Pressed)
                {
                    if (current.Buttons.LeftShoulder == ButtonState.Released)
                    {
                        onLB(this, new InputEventArgs(gamepadNumber, InputState.Released, new Vector2(0, 0)));
                    }
                }
            }
            if (onRB != null)
            {
                if (current.Buttons.RightShoulder == ButtonState.Pressed)
                {
                    if (recent.Buttons.RightShoulder == ButtonState.Released)
                    {
                        onRB(this, new InputEventArgs(gamepadNumber, InputState.Pressed, new Vector2(1, 0)));
                    }
                    else
                    {
                        onRB(this, new InputEventArgs(gamepadNumber, InputState.Held, new Vector2(1, 0)));
                    }
                }
                if (recent.Buttons.RightShoulder == ButtonState.Pressed)
                {
                    if (current.Buttons.RightShoulder == ButtonState.Released)
                    {
                        onRB(this, new InputEventArgs(gamepadNumber, InputState.Released, new Vector2(0, 0)));
                    }
                }
            }
            if (onStart != null)
            {
                if (current.Buttons.Start == ButtonState.Pressed)
                {
                    if (recent.Buttons.Start == ButtonState.Released)
                    {
                        onStart(this, new InputEventArgs(gamepadNumber, InputState.Pressed, new Vector2(1, 0)));
                    }
                    else
                    {
                        onStart(this, new InputEventArgs(gamepadNumber, InputState.Held, new Vector2(1, 0)));
                    }
                }
                if (recent.Buttons.Start == ButtonState.Pressed)
                {
                    if (current.Buttons.Start == ButtonState.Released)
                    {
                        onStart(this, new InputEventArgs(gamepadNumber, InputState.Released, new Vector2(0, 0)));
                    }
                }
            }
            if (onBack != null)
            {
                if (current.Buttons.Back == ButtonState.Pressed)
                {
                    if (recent.Buttons.Back == ButtonState.Released)
                    {
                        onBack(this, new InputEventArgs(gamepadNumber, InputState.Pressed, new Vector2(1, 0)));
                    }
                    else
                    {
                        onBack(this, new InputEventArgs(gamepadNumber, InputState.Held, new Vector2(1, 0)));
                    }
                }
                if (recent.Buttons.Back == ButtonState.Pressed)
                {
                    if (current.Buttons.Back == ButtonState.Released)
                    {
                        onBack(this, new InputEventArgs(gamepadNumber, InputState.Released, new Vector2(0, 0)));
                    }
                }
            }
            if (onLeftStickButton != null)
            {
                if (current.Buttons.LeftStick == ButtonState.Pressed)
                {
                    if (recent.Buttons.LeftStick == ButtonState.Released)
                    {
                        onLeftStickButton(this, new InputEventArgs(gamepadNumber, InputState.Pressed, new Vector2(1, 0)));
                    }
                    else
                    {
                        onLeftStickButton(this, new InputEventArgs(gamepadNumber, InputState.Held, new Vector2(1, 0)));
                    }
                }
                if (recent.Buttons.LeftStick == ButtonState.Pressed)
                {
                    if (current.Buttons.LeftStick == ButtonState.Released)
                    {
                        onLeftStickButton(this, new InputEventArgs(gamepadNumber, InputState.Released, new Vector2(0, 0)));
                    }
                }
            }
            if (onRightStickButton != null)
            {
                if (current.Buttons.RightStick == ButtonState.Pressed)
                {
                    if (recent.Buttons.RightStick == ButtonState.Released)
                    {
                        onRightStickButton(this, new InputEventArgs(gamepadNumber, InputState.Pressed, new Vector2(1, 0)));
                    }
                    else
                    {
                        onRightStickButton(this, new InputEventArgs(gamepadNumber, InputState.Held, new Vector2(1, 0)));
                    }
                }
                if (recent.Buttons.RightStick == ButtonState.Pressed)
                {
                    if (current.Buttons.RightStick == ButtonState.Released)
                    {
                        onRightStickButton(this, new InputEventArgs(gamepadNumber, InputState.Released, new Vector2(0, 0)));
                    }
                }
            }
            if (onBig != null)
            {
                if (current.Buttons.BigButton == ButtonState.Pressed)
                {
                    if (recent.Buttons.BigButton == ButtonState.Released)
                    {
                        onBig(this, new InputEventArgs(gamepadNumber, InputState.Pressed, new Vector2(1, 0)));
                    }
                    else
                    {
                        onBig(this, new InputEventArgs(gamepadNumber, InputState.Held, new Vector2(1, 0)));
                    }
                }
                if (recent.Buttons.BigButton == ButtonState.Pressed)
                {
                    if (current.Buttons.BigButton == ButtonState.Released)
                    {
                        onBig(this, new InputEventArgs(gamepadNumber, InputState.Released, new Vector2(0, 0)));
                    }
                }
            }
            // Triggers are analog, so any non-zero value counts as pulled. The three checks cover
            // zero to non-zero (Pressed), non-zero both times (Held) and non-zero to zero
            // (Released); one fires while the trigger is or was in use, none while it stays at 0.
            // The value rides in X: a half pull gives (0.5,0), and Released carries the current 0,
            // giving (0,0).
            if (onLeftTrigger != null)
            {
                if (current.Triggers.Left != 0)
                {
                    if (recent.Triggers.Left == 0)
                    {
                        onLeftTrigger(this, new InputEventArgs(gamepadNumber, InputState.Pressed, new Vector2(current.Triggers.Left, 0)));
                    }
                }
                if (current.Triggers.Left != 0)
                {
                    if (recent.Triggers.Left != 0)
                    {
                        onLeftTrigger(this, new InputEventArgs(gamepadNumber, InputState.Held, new Vector2(current.Triggers.Left, 0)));
                    }
                }
                if (current.Triggers.Left == 0)
                {
                    if (recent.Triggers.Left != 0)
                    {
                        onLeftTrigger(this, new InputEventArgs(gamepadNumber, InputState.Released, new Vector2(current.Triggers.Left, 0)));
                    }
                }
            }
            if (onRightTrigger != null)
            {
                if (current.Triggers.Right != 0)
                {
                    if (recent.Triggers.Right == 0)
                    {
                        onRightTrigger(this, new InputEventArgs(gamepadNumber, InputState.Pressed, new Vector2(current.Triggers.Right, 0)));
                    }
                }
                if (current.Triggers.Right != 0)
                {
                    if (recent.Triggers.Right != 0)
                    {
                        onRightTrigger(this, new InputEventArgs(gamepadNumber, InputState.Held, new Vector2(current.Triggers.Right, 0)));
                    }
                }
                if (current.Triggers.Right == 0)
                {
                    if (recent.Triggers.Right != 0)
                    {
                        onRightTrigger(this, new InputEventArgs(gamepadNumber, InputState.Released, new Vector2(current.Triggers.Right, 0)));
                    }
                }
            }
            // Raised as Held every frame except the one where the stick returns to rest: a
            // non-zero current fires, zero in both frames fires (0,0), but zero after non-zero is
            // skipped. E.g. frames (0.4,0), (0,0), (0,0) raise (0.4,0), nothing, then (0,0).
            if (onLeftThumbStick != null)
            {
                if (! current.ThumbSticks.Left.Equals(new Vector2(0, 0)) || recent.ThumbSticks.Left.Equals(new Vector2(0,0)))
                {
                    onLeftThumbStick(this, new InputEventArgs(gamepadNumber, InputState.Held, this.recalculateThumbPosition(current.ThumbSticks.Left)));
                }
            }
            // Same rule as the left stick, applied to the right stick's own current and recent
            // values.
            if (onRightThumbStick != null)
            {
                if (!current.ThumbSticks.Right.Equals(new Vector2(0, 0)) || recent.ThumbSticks.Right.Equals(new Vector2(0,0)))
                {
                    onRightThumbStick(this, new InputEventArgs(gamepadNumber, InputState.Held, this.recalculateThumbPosition(current.ThumbSticks.Right)));
                }
            }
            // Must stay last: every comparison above needs the previous frame's state. Without it
            // the checks would keep comparing against an old snapshot, and a held button, for one,
            // would report Pressed each frame.
            recent = current;
        }


        /// <summary>
        /// Clamps each axis separately to [-1, 1]; dividing by realnumber, which is 1.0, leaves the
        /// value unchanged. For example (1.3, -2) becomes (1, -1) and (0.5, 0.2) passes through as
        /// is. Because the axes are clamped independently, a diagonal can keep a length up to about
        /// 1.41.
        /// </summary>
        protected Vector2 recalculateThumbPosition(Vector2 input)
        {
            float realnumber = 1.0f;
            if (input.X > realnumber)
            {
                input.X = realnumber;
            }
            if (input.X < -realnumber)
            {
                input.X = -realnumber;
            }
            if (input.Y > realnumber)
            {
                input.Y = realnumber;
            }
            if (input.Y < -realnumber)
            {
                input.Y = -realnumber;
            }
            return input / realnumber;
        }

        /// <summary>
        /// Read-only view of the mode; type is assigned only in the constructors, so the value
        /// never changes after construction.
        /// </summary>
        public ControlType InputType {
            get { return type; }
        }

    }
}
