/*
 * Base camera that holds a look-at pose and a perspective projection, derives a view frustum from
 * them for culling, and pushes its position and matrices into a shader before drawing. Initialize
 * must run first: it builds the view, projection and frustum and creates the shader. Update then
 * rebuilds only the view and frustum from the current pose, so pose setters take effect on the
 * next Update. Begin applies the viewport to the graphics device and hands the matrices on, and
 * drawEntityList passes the camera to the collection so each entity can cull against it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework {
    public abstract class AbstractCamera {
        protected Vector3 _position;
        protected Vector3 _lookAt;
        protected Vector3 _up;

        protected Matrix _viewMatrix;
        protected Matrix _projectionMatrix;

        protected Viewport _viewport;

        protected float _nearPlaneDistance;
        protected float _farPlaneDistance;

        protected BoundingFrustum _viewFrustum;

        protected float _fovDeg;


        //Shader, which Shader-Paramaters should be set in begin
        private Shader _shaderToSetUpSharedParameters;

        public virtual void Initialize(Viewport viewport, float fovDeg, float nearPlane, float farPlane) {
            _position = Vector3.Zero;
            // Default pose: at the origin, looking along +Z, with Vector3.Up as up.
            _lookAt = new Vector3(0, 0, 1);
            _up = Vector3.Up;
            _nearPlaneDistance = nearPlane;
            _farPlaneDistance = farPlane;
            _fovDeg = fovDeg;

            _viewport = viewport;
            // The depth range is set to 0–1 whatever the incoming viewport held.
            _viewport.MinDepth = 0f;
            _viewport.MaxDepth = 1f;

            _viewMatrix = Matrix.CreateLookAt(_position, _lookAt, _up);
            // Field of view is given in degrees and converted here; the aspect ratio comes from
            // the viewport, e.g. 1280×720 gives about 1.78.
            _projectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(fovDeg), _viewport.AspectRatio, nearPlane, farPlane);
            _viewFrustum = new BoundingFrustum(_viewMatrix * _projectionMatrix);

            // Created only once, so re-running Initialize through the Viewport setter keeps the
            // same shader instance.
            if(_shaderToSetUpSharedParameters == null)
                _shaderToSetUpSharedParameters = new PhongShader();
        }

        protected bool _CullingEnabled = true;

        public virtual void Update(float dt) {
            // The projection is not rebuilt here; it changes only through Initialize.
            _viewMatrix = Matrix.CreateLookAt(_position, _lookAt, _up);
            _viewFrustum = new BoundingFrustum(_viewMatrix * _projectionMatrix);
        }

        public void Begin() {
            XnInSightGame.GetInstance().GraphicsDevice.Viewport = Viewport;

            _shaderToSetUpSharedParameters.CameraPosition = Position;
            _shaderToSetUpSharedParameters.ViewMatrix = ViewMatrix;
            _shaderToSetUpSharedParameters.ProjectionMatrix = ProjectionMatrix;
        }

        public void End() { }

        /// <summary>
        /// Checks if per culling something in the BoundingBox can be seen by the camera
        /// </summary>
        public bool CanSee(BoundingBox Box) {
            if(!_CullingEnabled)
                return true;

            // Intersects covers boxes crossing a frustum plane; the Contains check covers boxes
            // lying fully inside.
            if(_viewFrustum.Intersects(Box))
                return true; //Partially Visible
            else if(_viewFrustum.Contains(Box) == ContainmentType.Contains)
                return true;

            return false; //Not visible at all
        }

        public virtual void drawEntityList(EntityCollection entities) {
            entities.drawEntities(this);
        }

        public Viewport Viewport {
            get { return _viewport; }
            set {
                _viewport = value;
                // Assigning a viewport re-runs Initialize, which also resets position, lookAt and
                // up to their defaults and rebuilds the projection for the new aspect ratio.
                Initialize(_viewport, _fovDeg, _nearPlaneDistance, _farPlaneDistance);
            }
        }


        public virtual Vector3 Position {
            get { return _position; }
            set { _position = value; }
        }

        public virtual Vector3 lookAt {
            get { return _lookAt; }
            set { _lookAt = value; }
        }

        public virtual Vector3 up {
            get { return _up; }
            set { _up = value; _up.Normalize(); }
        }

        public Matrix ViewMatrix {
            get { return _viewMatrix; }
        }

        public Matrix ProjectionMatrix {
            get { return _projectionMatrix; }
        }

        public float NearPlaneDistance {
            get { return _nearPlaneDistance; }
        }

        public float FarPlaneDistance {
            get { return _farPlaneDistance; }
        }

        public bool CullingEnabled {
            get { return _CullingEnabled; }
            set { _CullingEnabled = value; }
        }
    }
}
