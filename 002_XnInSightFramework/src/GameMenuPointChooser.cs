/*
 * Implements a menu entry that cycles through a list of named options with left and right arrows
 * instead of opening a submenu. Options are added with AddChooserOption, and the entry stays
 * disabled until at least two exist. ChooseLeft and ChooseRight move a wrapping selection index
 * and raise OnSelected with the new option's name. Draw reads the same index to pick the image and
 * title shown between the arrows. LoadContent forwards to the options present when it runs, so
 * options added afterwards are not loaded by it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace XnInSightFramework
{
    public class GameMenuPointChooser : GameMenuPoint
    {

        /// <summary>
        /// Options are kept in the order they were added; _SelectedIndex points into this list and
        /// starts at 0.
        /// </summary>
        private List<ChooserElement> _ChoserElements;
        private int _SelectedIndex;

        private Texture2D _ImageLeft;
        private Texture2D _ImageLeftSelected;
        private Texture2D _ImageRight;
        private Texture2D _ImageRightSelected;

        /// <summary>
        /// Width of each arrow in the same base units as _Width, converted to window pixels at draw
        /// time.
        /// </summary>
        private int _ArrowWidth;



        /// <summary>
        /// These events hide the base events of the same name. Handlers attached through a
        /// GameMenuPoint reference go to the base events, not to these.
        /// </summary>
        new public event EventHandler<GenericEventArgs<GameMenuPoint.MenuArguments>> OnActivated;
        new public event EventHandler<GenericEventArgs<GameMenuPoint.MenuArguments>> OnSelected;

        public GameMenuPointChooser(GameMenu Menu)
            : base(Menu, "")
        {
            // Arrows start square: their width is the entry's height at construction and does not
            // follow later height changes.
            _ArrowWidth = Height;

            _ChoserElements = new List<ChooserElement>();

            // The default arrow textures come from embedded content; the Arrow* setters can
            // replace them.
            _ImageLeft = XnInSightGame.GetInstance().EmbeddedContent.Load<Texture2D>("ArrowLeft");
            _ImageRight = XnInSightGame.GetInstance().EmbeddedContent.Load<Texture2D>("ArrowRight");

            _ImageLeftSelected = XnInSightGame.GetInstance().EmbeddedContent.Load<Texture2D>("ArrowLeftSelected");
            _ImageRightSelected = XnInSightGame.GetInstance().EmbeddedContent.Load<Texture2D>("ArrowRightSelected");


            // The entry starts disabled, and both AddChooserOption overloads enable it once a
            // second option arrives.
            _disabled = true;
        }

        public override void AddSubMenuPoint(GameMenuPoint MenuPointToAdd)
        {
            // Always throws, because a chooser holds options rather than submenu points.
            throw new Exception("You should not use this Point as Button. When you want to add an chooser option, use AddChooserOption()");
        }

        public void AddChooserOption(string Name, string Title, string ImagePath, String ImageSelectedPath)
        {
            _ChoserElements.Add(new ChooserElement(Name, Title, ImagePath, ImageSelectedPath));

            // With fewer than two options there is nothing to switch to, so the entry stays
            // disabled.
            if (_ChoserElements.Count >= 2)
                _disabled = false;
        }
        public void AddChooserOption(string Name, string Title)
        {
            _ChoserElements.Add(new ChooserElement(Name, Title));

            if (_ChoserElements.Count >= 2)
                _disabled = false;
        }

        public override void ChooseLeft()
        {
            // Adding Count before the modulo keeps the result non-negative: index 0 with 3 options
            // gives (0 - 1 + 3) % 3 = 2. With no options the modulo by zero throws
            // DivideByZeroException.
            _SelectedIndex = (_SelectedIndex - 1 + _ChoserElements.Count) % _ChoserElements.Count;
            if (OnSelected != null)
                OnSelected(this, new GenericEventArgs<MenuArguments>(MenuArguments.Create(_ChoserElements[_SelectedIndex].Name, _Menu)));
        }

        public override void ChooseRight()
        {
            // Wraps from the last option back to the first: index 2 with 3 options gives 0.
            _SelectedIndex = (_SelectedIndex + 1) % _ChoserElements.Count;
            if (OnSelected != null)
                OnSelected(this, new GenericEventArgs<MenuArguments>(MenuArguments.Create(_ChoserElements[_SelectedIndex].Name, _Menu)));
        }

        public override void LoadContent()
        {
            // Base content loads first, then each option's own content.
            base.LoadContent();

            foreach (ChooserElement e in _ChoserElements)
                e.LoadContent();
        }

        public override void Draw(bool Selected)
        {
            // Draws into the full-window viewport with the global sprite batch. Every position is
            // in base units converted by BaseWidthToWindow and BaseHeightToWindow.
            GraphicsDevice graphics = XnInSightGame.GetInstance().GraphicsDevice;
            graphics.Viewport = XnInSightGame.GetInstance().FullWindowViewport;
            SpriteBatch spriteBatch = XnInSightGame.GetInstance().GlobalSpriteBatch;

            Color clr = Color.White;

            // A disabled entry is tinted 60 percent grey, and the tint multiplies the colors of
            // every texture drawn below.
            if (this._disabled)
                clr = new Color(0.6f, 0.6f, 0.6f, 1);


            spriteBatch.Begin();

            if (Selected)
            {
                // The layout runs left to right: the left arrow at the entry's origin, then the
                // option image with Width minus two arrow widths, then the right arrow. With menu
                // and entry x summing to 100, Width 300 and ArrowWidth 40, the spans are 100 to
                // 140, 140 to 360 and 360 to 400.
                spriteBatch.Draw(_ImageLeftSelected,
                    new Rectangle(XnInSightGame.GetInstance().BaseWidthToWindow(_Menu.X + _X), XnInSightGame.GetInstance().BaseHeightToWindow(_Menu.Y + _Y)
                    , XnInSightGame.GetInstance().BaseWidthToWindow(_ArrowWidth), XnInSightGame.GetInstance().BaseHeightToWindow(_Height)), clr);
                // Shows the current option's selected image; with no options the list indexer
                // throws here.
                spriteBatch.Draw(_ChoserElements[_SelectedIndex].ImageSelected,
                    new Rectangle(XnInSightGame.GetInstance().BaseWidthToWindow(_Menu.X + _X) + XnInSightGame.GetInstance().BaseWidthToWindow(_ArrowWidth)
                    , XnInSightGame.GetInstance().BaseHeightToWindow(_Menu.Y + _Y), XnInSightGame.GetInstance().BaseWidthToWindow(_Width - _ArrowWidth - _ArrowWidth)
                    , XnInSightGame.GetInstance().BaseHeightToWindow(_Height)), clr);
                spriteBatch.Draw(_ImageRightSelected,
                    new Rectangle(XnInSightGame.GetInstance().BaseWidthToWindow(_Menu.X + _X) + XnInSightGame.GetInstance().BaseWidthToWindow(_ArrowWidth)
                    + XnInSightGame.GetInstance().BaseWidthToWindow(_Width - _ArrowWidth - _ArrowWidth), XnInSightGame.GetInstance().BaseHeightToWindow(_Menu.Y + _Y),
                    XnInSightGame.GetInstance().BaseWidthToWindow(_ArrowWidth), XnInSightGame.GetInstance().BaseHeightToWindow(_Height)), clr);

                // The title is drawn only when non-empty. It is offset by the arrow width plus the
                // title offsets and uses the selected text color.
                if (_ChoserElements[_SelectedIndex].Title != "")
                    spriteBatch.DrawString(_Menu.MenuTextFont, _ChoserElements[_SelectedIndex].Title
                       , new Vector2(XnInSightGame.GetInstance().BaseWidthToWindow(_Menu.X + _X + _ArrowWidth + _TitlePositionX)
                       , XnInSightGame.GetInstance().BaseHeightToWindow(_Menu.Y + _Y + _TitlePositionY)), _Menu.MenuTextFontColorSelected);
            }
            else
            {
                // Same layout, using the normal textures and text color.
                spriteBatch.Draw(_ImageLeft,
                   new Rectangle(XnInSightGame.GetInstance().BaseWidthToWindow(_Menu.X + _X), XnInSightGame.GetInstance().BaseHeightToWindow(_Menu.Y + _Y)
                   , XnInSightGame.GetInstance().BaseWidthToWindow(_ArrowWidth), XnInSightGame.GetInstance().BaseHeightToWindow(_Height)), clr);
                spriteBatch.Draw(_ChoserElements[_SelectedIndex].Image,
                    new Rectangle(XnInSightGame.GetInstance().BaseWidthToWindow(_Menu.X + _X) + XnInSightGame.GetInstance().BaseWidthToWindow(_ArrowWidth)
                    , XnInSightGame.GetInstance().BaseHeightToWindow(_Menu.Y + _Y), XnInSightGame.GetInstance().BaseWidthToWindow(_Width - _ArrowWidth - _ArrowWidth)
                    , XnInSightGame.GetInstance().BaseHeightToWindow(_Height)), clr);
                spriteBatch.Draw(_ImageRight,
                    new Rectangle(XnInSightGame.GetInstance().BaseWidthToWindow(_Menu.X + _X) + XnInSightGame.GetInstance().BaseWidthToWindow(_ArrowWidth)
                    + XnInSightGame.GetInstance().BaseWidthToWindow(_Width - _ArrowWidth - _ArrowWidth), XnInSightGame.GetInstance().BaseHeightToWindow(_Menu.Y + _Y),
                    XnInSightGame.GetInstance().BaseWidthToWindow(_ArrowWidth), XnInSightGame.GetInstance().BaseHeightToWindow(_Height)), clr);
                if (_ChoserElements[_SelectedIndex].Title != "")
                    spriteBatch.DrawString(_Menu.MenuTextFont, _ChoserElements[_SelectedIndex].Title
                       , new Vector2(XnInSightGame.GetInstance().BaseWidthToWindow(_Menu.X + _X + _ArrowWidth + _TitlePositionX)
                       , XnInSightGame.GetInstance().BaseHeightToWindow(_Menu.Y + _Y + _TitlePositionY)), _Menu.MenuTextFontColor);
            }

            spriteBatch.End();

        }

        public string GetChooserOption(int atPosition)
        {
            // Only the upper bound is checked here; a negative position is rejected by the list
            // indexer instead.
            if (atPosition >= _ChoserElements.Count)
                throw new Exception("Index out of bounds");
            return _ChoserElements[atPosition].Name;
        }

        public int NumberOfChoosrOptions
        {
            get
            {
                return _ChoserElements.Count;
            }
        }

        public int ArrowWidth
        {
            get
            {
                return _ArrowWidth;
            }
            set
            {
                // A new value shifts the image and the right arrow at the next Draw, and the image
                // narrows by twice the increase.
                _ArrowWidth = value;
            }
        }

        /// <summary>
        /// Write-only replacements for the textures loaded in the constructor; they take effect at
        /// the next Draw.
        /// </summary>
        public Texture2D ArrowLeft
        {
            set
            {
                _ImageLeft = value;
            }
        }
        public Texture2D ArrowRight
        {
            set
            {
                _ImageRight = value;
            }
        }
        public Texture2D ArrowLeftSelected
        {
            set
            {
                _ImageLeftSelected = value;
            }
        }
        public Texture2D ArrowRightSelected
        {
            set
            {
                _ImageRightSelected = value;
            }
        }
    }
}
