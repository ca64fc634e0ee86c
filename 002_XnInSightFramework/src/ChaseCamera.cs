using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework {
    /// <summary>
    /// Follow camera pulled toward a point behind the chased entity by a damped spring.
    /// </summary>
    public class ChaseCamera : AbstractCamera {
        private Entity chase;
        private Vector3 chaseUp = Vector3.Up;

        private Vector3 _desiredPositionOffset = new Vector3(0.0f, 350.0f, 600.0f);
        private Vector3 _lookAtOffset = new Vector3(0.0f, 0.0f, 0.0f);

        private Vector3 _desiredPosition;
        private Vector3 velocity;

        /// <summary>
        /// With these defaults the damping ratio is 600 / (2·√(1800·50)) = 600 / 600 = 1, which is
        /// critical damping with no overshoot.
        /// </summary>
        private float stiffness = 1800.0f;
        private float damping = 600.0f;
        private float mass = 50.0f;

        public ChaseCamera(Viewport viewport, float fovDeg, float nearPlane, float farPlane, Entity chase) {
            Initialize(viewport, fovDeg, nearPlane, farPlane);
            // Initialize runs first because it resets position and look-at, which are set just
            // below.
            this.chase = chase;

            _position = chase.Position + _desiredPositionOffset;

            _desiredPosition = chase.Position;
            lookAt = chase.Position;
        }

        public override void Update(float dt) {
            Vector3 chasePosition = chase.Position;
            Vector3 chaseDirection = chase.WorldMatrix.Forward;

            // Calculate the camera's current position.
            Matrix chaseRotation = Matrix.Identity;
            chaseRotation.Forward = chaseDirection;
            chaseRotation.Up = chaseUp;
            // The basis follows the entity's heading but keeps the world up vector, so the camera
            // does not roll with the entity.
            chaseRotation.Right = Vector3.Cross(chaseUp, chaseDirection);

            // The offset turns with the entity, so (0, 350, 600) stays behind and above it
            // whichever way it faces.
            _desiredPosition = chasePosition + Vector3.TransformNormal(_desiredPositionOffset, chaseRotation);
            _lookAt = chasePosition + Vector3.TransformNormal(_lookAtOffset, chaseRotation);
            // Calculate spring forces.
            Vector3 stretch = Position - _desiredPosition;
            Vector3 force = -stiffness * stretch - damping * velocity;

            // Apply acceleration.
            Vector3 acceleration = force / mass;
            // Velocity is updated before position, and the position step uses the new velocity.
            velocity += acceleration * dt;

            _position += velocity * dt;

            // in der orginalen Version bewegte sich die Kamera etwas zufällig, wohl manchmal ungewollt sehr weit weg.
            // Die Animation wird wohl dadurch zurückgesetzt.
            if(stretch.Length() >= 2 * _desiredPositionOffset.Length()) {
                _position = _desiredPosition;
                velocity = new Vector3();
            }

            // Runs last so the view matrix uses the position and look-at just computed.
            base.Update(dt);
        }


        /// <summary>
        /// Forces the spring to settle immediately.
        /// </summary>
        public void Reset() {
            velocity = Vector3.Zero;
            _position = _desiredPosition;
        }

        #region Getters and Setters
        /// <summary>
        /// Gets or sets the position of the camera.
        /// </summary>
        public override Vector3 Position {
            get { return _position; }
            // The value is a base point: the camera goes to value plus the unrotated offset, so
            // reading Position back does not return what was set.
            set { _position = value + _desiredPositionOffset;
                  _desiredPosition = value + _desiredPositionOffset;
                  velocity = new Vector3();
            }
        }

        /// <summary>
        /// Gets or sets the stiffness of the camera's spring.
        /// </summary>
        public float Stiffness {
            get { return stiffness; }
            set { stiffness = value; }
        }

        /// <summary>
        /// Gets or sets the damping of the camera's spring.
        /// </summary>
        public float Damping {
            get { return damping; }
            set { damping = value; }
        }

        /// <summary>
        /// Gets or sets the mass of the particle attached to the camera's spring.
        /// </summary>
        public float Mass {
            get { return mass; }
            set { mass = value; }
        }

        /// <summary>
        /// Distance from chasObject's origin.
        /// </summary>
        public Vector3 PositionOffset {
            get { return _desiredPositionOffset; }
            set { _desiredPositionOffset = value; }
        }

        public Vector3 LookAtOffset {
            get { return _lookAtOffset; }
            set { _lookAtOffset = value; }
        }

        #endregion
    }
}
