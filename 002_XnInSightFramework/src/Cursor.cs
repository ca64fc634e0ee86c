/*
 * Tracks a 2D cursor inside one camera's viewport, turns its position into a world-space picking
 * ray on each update, and draws it as a centered sprite. The position is kept twice, once relative
 * to the viewport and once relative to the window; each setter recomputes the other from the
 * viewport origin. AbovePickableObject switches the sprite between its standard and picked colors.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace XnInSightFramework
{
    public class Cursor
    {
        private Vector2 _viewportPosition;
        private Vector2 _windowPosition;
        private AbstractCamera _camera;
        private Ray _aimingRay;

        private Texture2D _imageStd;
        private Color _colorStd;
        private Texture2D _imagePicked;
        private Color _colorPicked;
        private bool _picked;

        /// <summary>
        /// _camera must be assigned before ViewportPosition, because that setter reads the camera's
        /// viewport. The picked texture and color start equal to the standard ones, and only the
        /// color can later differ, through ColorPicked.
        /// </summary>
        public Cursor(Texture2D cursorImage, AbstractCamera camera, Color color, Vector2 positionInViewport)
        {
            _camera = camera;
            ViewportPosition = positionInViewport;
            _imageStd = cursorImage;
            _imagePicked = cursorImage;
            _colorStd = color;
            _colorPicked = color;
        }


        /// <summary>
        /// Unprojects the window position at depth 0 and depth 1 to get points on the near and far
        /// planes. Their normalized difference is the direction of a ray that starts at the camera
        /// position. Unproject subtracts the viewport origin itself, which is why window
        /// coordinates are passed. dt is unused.
        /// </summary>
        public void Update(float dt)
        {
            Vector3 pointOnTheNearPlane;
            Vector3 pointOnTheFarPlane;
            Vector3 direction;
            Viewport vp = _camera.Viewport;

            pointOnTheNearPlane = vp.Unproject(new Vector3(WindowPosition, 0), _camera.ProjectionMatrix, _camera.ViewMatrix, Matrix.Identity);
            pointOnTheFarPlane = _camera.Viewport.Unproject(new Vector3(WindowPosition, 1), _camera.ProjectionMatrix, _camera.ViewMatrix, Matrix.Identity);
            direction = pointOnTheFarPlane - pointOnTheNearPlane;
            direction.Normalize();

            AimingRay = new Ray(_camera.Position, direction);
        }


        /// <summary>
        /// Opens and closes its own Begin/End pair on the shared sprite batch. The offset of half
        /// the standard image's size centers the sprite: a 32 by 32 image at window position (100,
        /// 100) is drawn from (84, 84).
        /// </summary>
        public void Draw()
        {
            SpriteBatch _spriteBatch = XnInSightGame.GetInstance().GlobalSpriteBatch;
            _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            if (_picked)
            {
                _spriteBatch.Draw(_imagePicked, WindowPosition - new Vector2(_imageStd.Width / 2, _imageStd.Height / 2), _colorPicked);
            }
            else
            {
                _spriteBatch.Draw(_imageStd, WindowPosition - new Vector2(_imageStd.Width / 2, _imageStd.Height / 2), _colorStd);
            }
            _spriteBatch.End();
        }


        /// <summary>
        /// Draws the ray from the last Update, 5000 units long.
        /// </summary>
        public void DrawAimingRay(AbstractCamera cam)
        {
            DebugDraw.DrawRay(cam, _aimingRay, 5000, Color.OrangeRed.ToVector4());
        }


        /// <summary>
        /// With the viewport at window offset (640, 0), viewport position (10, 20) becomes window
        /// position (650, 20).
        /// </summary>
        public Vector2 ViewportPosition
        {
            get
            {
                return _viewportPosition;
            }
            set
            {
                _viewportPosition = value;
                _windowPosition = value + new Vector2(_camera.Viewport.X, _camera.Viewport.Y);
            }
        }

        public Vector2 WindowPosition
        {
            get
            {
                return _windowPosition;
            }
            set
            {
                _windowPosition = value;
                _viewportPosition = value - new Vector2(_camera.Viewport.X, _camera.Viewport.Y);
            }
        }

        public Ray AimingRay
        {
            get
            {
                return _aimingRay;
            }
            set
            {
                _aimingRay = value;
            }
        }

        public Color ColorStandard
        {
            get
            {
                return _colorStd;
            }
            set
            {
                _colorStd = value;
            }
        }
        public Color ColorPicked
        {
            get
            {
                return _colorPicked;
            }
            set
            {
                _colorPicked = value;
            }
        }

        public bool AbovePickableObject
        {
            get
            {
                return _picked;
            }
            set
            {
                _picked = value;
            }
        }
    }
}
