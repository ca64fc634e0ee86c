using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework
{
    /// <summary>
    /// A freely flying camera that is steered by the thumbsticks or by keyboard and mouse
    /// </summary>
    public class SpectatorCamera : AbstractCamera
    {
        /// <summary>
        /// _movingSpeed holds 100 times MovingSpeed, and _sensibility holds 2 times Sensibility.
        /// </summary>
        private float       _movingSpeed;
        private float       _sensibility;
        private ControlUnit _controls;
        private float       _deltaTime;
        private bool        controlEnable;
        private Vector2     _toChangeView;

        /// <summary>
        /// Initializes the spectator camera
        /// </summary>
        /// <param name="viewport">Viewport the camera renders to</param>
        /// <param name="controls">Controls that steer the camera</param>
        /// <param name="fovDeg">Field of view in degrees</param>
        /// <param name="nearPlane">Distance of the near plane</param>
        /// <param name="farPlane">Distance of the far plane</param>
        /// <param name="movingSpeed">Speed of the movement</param>
        /// <param name="sensibility">Speed of the rotation</param>
        public SpectatorCamera(Viewport viewport, ControlUnit controls, float fovDeg, float nearPlane, float farPlane, float movingSpeed, float sensibility)
        {
            Initialize(viewport, fovDeg, nearPlane, farPlane);
            _controls = controls;
            MovingSpeed = movingSpeed;
            Sensibility = sensibility;
            _deltaTime = 0f;
            // Set last, after _controls is assigned, because the setter subscribes to its events.
            // The field starts false, so this subscribes.
            ControlEnable = true;
        }

        /// <summary>
        /// Turns the view by the collected input and updates the camera
        /// </summary>
        /// <param name="dt">Time since the last update</param>
        public override void Update(float dt)
        {
            // Stored so that move, which runs from input events, scales by the latest frame time.
            _deltaTime = dt;
            Vector3 direction = _lookAt - _position;
            direction.Normalize();
            Vector3 right = Vector3.Cross(direction, _up);
            // Each axis turns by at most maxStep per update. _toChangeView is zeroed afterwards,
            // so any excess is dropped: 2.5 turns by 1.
            float maxStep = 1f;
            Vector2 viewChange = Vector2.Zero;

            if (Math.Abs(_toChangeView.X) < maxStep)
            {
                viewChange.X = _toChangeView.X;
                _toChangeView.X = 0f;
            }
            else
            {
                viewChange.X = _toChangeView.X > 0f ? maxStep : -maxStep;
                _toChangeView.X = _toChangeView.X > 0f ? _toChangeView.X - maxStep : _toChangeView.X + maxStep;
            }

            if (Math.Abs(_toChangeView.Y) < maxStep)
            {
                viewChange.Y = _toChangeView.Y;
                _toChangeView.Y = 0f;
            }
            else
            {
                viewChange.Y = _toChangeView.Y > 0f ? maxStep : -maxStep;
                _toChangeView.Y -= _toChangeView.Y > 0f ? _toChangeView.Y - maxStep : _toChangeView.Y + maxStep;
            }

            // Angles are in radians: 1 × dt 0.016 × _sensibility 2 gives 0.032 rad of yaw about
            // world Y.
            Matrix yaw = Matrix.CreateRotationY(-1f * viewChange.X * _deltaTime * _sensibility);
            direction = Vector3.Transform(direction, yaw);
            // Pitch turns about the right axis taken before the yaw.
            Quaternion pitch = Quaternion.CreateFromAxisAngle(right, viewChange.Y * _deltaTime * _sensibility);
            direction = Vector3.Transform(direction, pitch);
            // Keeps lookAt one unit in front of the position.
            _lookAt = direction + _position;
            _toChangeView = Vector2.Zero;

            base.Update(dt);
        }

        /// <summary>
        /// Moves the camera forward/backward and sideways
        /// </summary>
        protected void move(object sender, InputEventArgs ie)
        {
            Vector3 direction = _lookAt - _position;
            direction.Normalize();
            _position += ie.range.Y * _movingSpeed * _deltaTime * direction;
            // lookAt moves by the same offset as the position, so the view direction is kept.
            _lookAt = lookAt + ie.range.Y * _movingSpeed * _deltaTime * direction;

            // direction × up gives the sideways axis used for strafing.
            Vector3 right = Vector3.Cross(direction, _up);
            _position += ie.range.X * _movingSpeed * _deltaTime * right;
            _lookAt = lookAt + ie.range.X * _movingSpeed * _deltaTime * right;
        }

        /// <summary>
        /// Collects the input for turning the view
        /// </summary>
        protected void changeView(object sender, InputEventArgs ie)
        {
            if (ControlManager.getInstance().PlayerControls(ie.player).InputType == ControlUnit.ControlType.KeysAndMouse)
            {
                // Mouse input is scaled by 20 and its Y flipped to match the stick's range and
                // direction.
                ie.range *= new Vector2(20f, -20f);
                _toChangeView += ie.range;
                return;
            }
            _toChangeView += ie.range;
        }

        /// <summary>
        /// Speed of the movement
        /// </summary>
        public float MovingSpeed
        {
            // Reading returns the value that was set: 0.5 is stored as 50 and read back as 0.5.
            get { return _movingSpeed * 0.01f; }
            set { _movingSpeed = value * 100f; }
        }

        /// <summary>
        /// Speed of the rotation
        /// </summary>
        public float Sensibility
        {
            get { return _sensibility * 0.5f; }
            set { _sensibility = value * 2f; }
        }

        /// <summary>
        /// Enables or disables steering the camera by the controls
        /// </summary>
        public bool ControlEnable
        {
            get { return controlEnable; }
            set
            {
                // Enabling twice returns early, so the handlers are never subscribed twice.
                if (value && controlEnable) { return; }

                if (value)
                {
                    controlEnable = true;
                    _controls.onRightThumbStick += changeView;
                    _controls.onLeftThumbStick += move;
                    if (_controls.InputType == ControlUnit.ControlType.KeysAndMouse)
                    {
                        // The mouse is locked only for keyboard-and-mouse controls.
                        ControlManager.getInstance().MouseLock = true;
                    }
                }
                else
                {
                    // Disabling again is harmless: removing an absent handler does nothing, and
                    // the mouse lock is released again.
                    controlEnable = false;
                    _controls.onRightThumbStick -= changeView;
                    _controls.onLeftThumbStick -= move;
                    if (_controls.InputType == ControlUnit.ControlType.KeysAndMouse)
                    {
                        ControlManager.getInstance().MouseLock = false;
                    }
                }
            }
        }
    }
}
