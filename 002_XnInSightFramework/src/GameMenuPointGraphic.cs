/*
 * A menu point that only shows an image. It passes empty strings for the other base arguments and
 * loads its texture only when a path is set. It ignores activation and refuses sub-points. When
 * drawn, it can shrink one side to keep its proportions under the window's stretch.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace XnInSightFramework
{
    public class GameMenuPointGraphic : GameMenuPoint
    {
        private Boolean _SafeProportions = true;

        public GameMenuPointGraphic(GameMenu Menu, String GraphicPath)
            : base(Menu, "", GraphicPath, "")
        {
        }

        public override void LoadContent()
        {
            if (_ImagePath != "")
            {
                _Image = XnInSightGame.GetInstance().Content.Load<Texture2D>(_ImagePath);
            }
        }

        public override void Activate()
        {
        }

        public override void AddSubMenuPoint(GameMenuPoint MenuPointToAdd)
        {
            throw new Exception("Don't do this, this is an Image, you can't select it ;)");
        }


        /// <summary>
        /// Scales _Width or _Height only for this call and restores both afterwards, so the shrink
        /// does not compound over frames. With a factor ratio of 1.5, a width of 300 draws as 200;
        /// with 0.5, a height of 200 draws as 100. The point is always drawn unselected.
        /// </summary>
        public override void Draw(Boolean Selected)
        {
            int memWidth = _Width;
            int memHeight = _Height;
            if (_SafeProportions)
            {
                float ratio = (XnInSightGame.GetInstance().BaseWidthToWindowFactor / XnInSightGame.GetInstance().BaseHeightToWindowFactor);
                if (ratio > 1.0f)
                {
                    _Width = (int)(_Width / ratio);
                }
                else
                {
                    _Height = (int)(_Height * ratio);
                }
            }

            base.Draw(false);
            _Width = memWidth;
            _Height = memHeight;
        }

        public bool SafeProportions
        {
            get { return _SafeProportions; }
            set { _SafeProportions = value; }
        }
    }
}
