/*
 * A menu entry drawn as a textured, titled rectangle inside its GameMenu, with child entries that
 * form a submenu tree. Construction sets a default layout from the menu's width and the game's
 * base-to-window factors. Images come either from two built-in 1x1 gray textures or from content
 * paths that LoadContent resolves, recursing into children, so the path-based constructors need
 * LoadContent before Draw. Select and Activate raise events unless the point is disabled. Draw
 * picks the normal, selected or activated art from the selection flag passed in and the stored
 * activated state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace XnInSightFramework
{
  public class GameMenuPoint
  {
    /// <summary>
    /// _X and _Y are offsets from the menu's own X and Y, in base units that Draw converts to
    /// window pixels.
    /// </summary>
    protected int _X;
    protected int _Y;

    /// <summary>
    /// Size in base units; the defaults come from InitConstructor.
    /// </summary>
    protected int _Width;
    protected int _Height;

    protected List<GameMenuPoint> _Entries;
    protected GameMenu _Menu;
    protected GameMenuPoint _Parent;

    protected Texture2D _Image;
    protected Texture2D _ImageSelected;
    /// <summary>
    /// Stays null unless an activated path was given or the ImageActivated setter was used, and
    /// Draw then never takes its activated branch.
    /// </summary>
    protected Texture2D _ImageActivated;
    protected bool _activated = false;

    /// <summary>
    /// Title offset from the point's top-left corner, in base units.
    /// </summary>
    protected int _TitlePositionX;
    protected int _TitlePositionY;

    protected Effect _DrawScreenQuad;

    #region Events
    /// <summary>
    /// Payload of both events; Select and Activate always send an empty Name together with the
    /// owning menu.
    /// </summary>
    public struct MenuArguments
    {
      public string Name;
      public GameMenu GameMenu;

      public static MenuArguments Create(string Name, GameMenu GameMenu)
      {
        MenuArguments arguments;
        arguments.Name = Name;
        arguments.GameMenu = GameMenu;
        return arguments;
      }
    }
    public event EventHandler<GenericEventArgs<MenuArguments>> OnActivated;
    public event EventHandler<GenericEventArgs<MenuArguments>> OnSelected;
    #endregion

    protected bool _disabled = false;

    protected string _ImagePath = "";
    protected string _SelectedImagePath = "";
    protected string _ImageActivatedPath = "";
    protected string _Title = "";
    public GameMenuPoint(GameMenu Menu, string Name)
    {
      _Menu = Menu;
      _Title = Name;

      // InitConstructor reads _Menu.Width, so _Menu must be assigned before this call; the same
      // order holds in every constructor.
      InitConstructor();

      // Standard Pictures from memory
      _Image = new Texture2D(XnInSightGame.GetInstance().GraphicsDevice, 1, 1, false, SurfaceFormat.Vector4);
      // A single Vector4 texel that Draw stretches over the whole rectangle: gray 0.4 at 70% alpha
      // for normal, a lighter 0.5 for selected. No activated image is made here.
      _Image.SetData<Vector4>(new Vector4[] { new Vector4(0.4f, 0.4f, 0.4f, 0.7f) });

      _ImageSelected = new Texture2D(XnInSightGame.GetInstance().GraphicsDevice, 1, 1, false, SurfaceFormat.Vector4);
      _ImageSelected.SetData<Vector4>(new Vector4[] { new Vector4(0.5f, 0.5f, 0.5f, 0.7f) });
    }
    public GameMenuPoint(GameMenu Menu, string Name, string ImagePath, string SelectedImagePath)
    {
      _Menu = Menu;
      _Title = Name;

      InitConstructor();

      // Only the paths are stored; _Image and _ImageSelected stay null until LoadContent loads
      // them.
      _ImagePath = ImagePath;
      _SelectedImagePath = SelectedImagePath;
    }
    public GameMenuPoint(GameMenu Menu, string Name, string ImagePath, string SelectedImagePath, string ActivatedImagePath)
    {
      _Menu = Menu;
      _Title = Name;

      InitConstructor();

      _ImagePath = ImagePath;
      _SelectedImagePath = SelectedImagePath;
      _ImageActivatedPath = ActivatedImagePath;
    }
    private void InitConstructor()
    {
      // Standard Settings for Position
      _X = (int)(10.0f / XnInSightGame.GetInstance().BaseWidthToWindowFactor);
      _Y = (int)(10.0f / XnInSightGame.GetInstance().BaseHeightToWindowFactor);
      // Margin _X on both sides, height at a 6:1 ratio. With factor 1 and a 300-wide menu: _X =
      // 10, _Width = 300 - 20 = 280, _Height = 280 / 6 = 46 by integer division.
      _Width = _Menu.Width - _X - _X;
      _Height = _Width / 6;

      // Standard Title Position
      _TitlePositionX = (int)(10.0f / XnInSightGame.GetInstance().BaseWidthToWindowFactor);
      _TitlePositionY = (int)(5.0f / XnInSightGame.GetInstance().BaseHeightToWindowFactor);

      // Standard List for all entries
      _Entries = new List<GameMenuPoint>();


      _DrawScreenQuad = XnInSightGame.GetInstance().EmbeddedContent.Load<Effect>("DrawScreenQuad");
    }

    public virtual void AddSubMenuPoint(GameMenuPoint MenuPointToAdd)
    {
      // A point already in the list is ignored. Adding it to a second parent overwrites Parent
      // without removing it from the first parent's Entries.
      if (!_Entries.Contains(MenuPointToAdd))
      {
        _Entries.Add(MenuPointToAdd);
        MenuPointToAdd._Parent = this;
      }
    }

    public virtual void Select()
    {
      // A disabled point raises nothing, and with no subscribers nothing happens.
      if (OnSelected != null && _disabled == false)
        OnSelected(this, new GenericEventArgs<MenuArguments>(MenuArguments.Create("", _Menu)));
    }

    public virtual void Activate()
    {
      // The flag is set before the disabled check, so a disabled point still becomes activated and
      // draws that way; only the event is suppressed.
      _activated = true;
      if (OnActivated != null && _disabled == false)
        OnActivated(this, new GenericEventArgs<MenuArguments>(MenuArguments.Create("", _Menu)));
    }


    public List<GameMenuPoint> Entries
    {
      get { return _Entries; }
    }

    public GameMenuPoint Parent
    {
      get { return _Parent; }
    }

    public int X
    {
      get { return _X; }
      set { _X = value; }
    }

    public int Y
    {
      get { return _Y; }
      set { _Y = value; }
    }

    public int Width
    {
      get { return _Width; }
      set { _Width = value; }
    }

    public int Height
    {
      get { return _Height; }
      set { _Height = value; }
    }

    public string Title
    {
      get { return _Title; }
      set { _Title = value; }
    }


    public Texture2D Image
    {
      set { _Image = value; }
    }

    public Texture2D ImageSelected
    {
      set { _ImageSelected = value; }
    }

    public Texture2D ImageActivated
    {
      set { _ImageActivated = value; }
    }

    public bool IsActivated
    {
      get { return _activated; }
      // Nothing else in this class clears the activated flag; callers reset it through this
      // setter.
      set { _activated = value; }
    }

    public bool Disabled
    {
      get { return _disabled; }
      set { _disabled = value; }
    }

    /// <summary>
    /// This is called by derived classes to choose the entry on left
    /// </summary>
    public virtual void ChooseLeft()
    {
    }


    /// <summary>
    /// This is called by derived classes to choose the entry on right
    /// </summary>
    public virtual void ChooseRight()
    {
    }

    public virtual void LoadContent()
    {
      // A non-empty image path loads both the normal and the selected texture, so the selected
      // path has to name loadable content as well. Points built with the gray defaults skip this
      // and keep those.
      if (_ImagePath != "")
      {
        _Image = XnInSightGame.GetInstance().Content.Load<Texture2D>(_ImagePath);
        _ImageSelected = XnInSightGame.GetInstance().Content.Load<Texture2D>(_SelectedImagePath);
      }
      if (_ImageActivatedPath != "")
      {
        _ImageActivated = XnInSightGame.GetInstance().Content.Load<Texture2D>(_ImageActivatedPath);
      }

      // Recursion loads the whole subtree, so calling this on the root prepares every entry.
      foreach (GameMenuPoint menuPoint in _Entries)
        menuPoint.LoadContent();
    }

    public virtual void Draw(bool Selected)
    {
      // We always draw this button on the full sized viewport
      GraphicsDevice GraphicsDevice = XnInSightGame.GetInstance().GraphicsDevice;
      // Positions are computed against the full window, so a smaller viewport left set by earlier
      // drawing would shift or clip the button.
      GraphicsDevice.Viewport = XnInSightGame.GetInstance().FullWindowViewport;

      SpriteBatch spriteBatch = XnInSightGame.GetInstance().GlobalSpriteBatch;
      Color tint = Color.White;
      // Disabled points draw at 60% brightness with full alpha.
      if (_disabled)
        tint = new Color(0.6f, 0.6f, 0.6f, 1.0f);

      // Each point opens and closes its own batch.
      spriteBatch.Begin();
      // Selected wins unless the point is activated and has an activated image. Such a point draws
      // that image whether selected or not, and every other case uses the normal image. For
      // example, selected and activated with no activated image gives the selected look.
      if (Selected && (_ImageActivated == null || _activated == false))
      {
        // Screen rectangle is the menu origin plus this point's offset, each converted from base
        // units to window pixels.
        spriteBatch.Draw(_ImageSelected, new Rectangle(XnInSightGame.GetInstance().BaseWidthToWindow(_Menu.X + _X),
                                                    XnInSightGame.GetInstance().BaseHeightToWindow(_Menu.Y + _Y),
                                                    XnInSightGame.GetInstance().BaseWidthToWindow(_Width),
                                                    XnInSightGame.GetInstance().BaseHeightToWindow(_Height)),
                                                    tint);
        if (_Title != "")
          spriteBatch.DrawString(_Menu.MenuTextFont, _Title, new Vector2(XnInSightGame.GetInstance().BaseWidthToWindow(_Menu.X + _X + _TitlePositionX),
                                                                                XnInSightGame.GetInstance().BaseHeightToWindow(_Menu.Y + _Y + _TitlePositionY)),
                                                                                _Menu.MenuTextFontColorSelected);
      }
      else if (_activated && _ImageActivated != null)
      {
        // Activated art still uses the selected text color.
        spriteBatch.Draw(_ImageActivated, new Rectangle(XnInSightGame.GetInstance().BaseWidthToWindow(_Menu.X + _X),
                                                    XnInSightGame.GetInstance().BaseHeightToWindow(_Menu.Y + _Y),
                                                    XnInSightGame.GetInstance().BaseWidthToWindow(_Width),
                                                    XnInSightGame.GetInstance().BaseHeightToWindow(_Height)),
                                                    tint);
        if (_Title != "")
          spriteBatch.DrawString(_Menu.MenuTextFont, _Title, new Vector2(XnInSightGame.GetInstance().BaseWidthToWindow(_Menu.X + _X + _TitlePositionX),
                                                                                XnInSightGame.GetInstance().BaseHeightToWindow(_Menu.Y + _Y + _TitlePositionY)),
                                                                                _Menu.MenuTextFontColorSelected);
      }
      else
      {
        spriteBatch.Draw(_Image, new Rectangle(XnInSightGame.GetInstance().BaseWidthToWindow(_Menu.X + _X),
                                          XnInSightGame.GetInstance().BaseHeightToWindow(_Menu.Y + _Y),
                                          XnInSightGame.GetInstance().BaseWidthToWindow(_Width),
                                          XnInSightGame.GetInstance().BaseHeightToWindow(_Height)),
                                          tint);

        // Only the plain look uses the plain text color.
        if (_Title != "")
          spriteBatch.DrawString(_Menu.MenuTextFont, _Title, new Vector2(XnInSightGame.GetInstance().BaseWidthToWindow(_Menu.X + _X + _TitlePositionX),
                                                                                XnInSightGame.GetInstance().BaseHeightToWindow(_Menu.Y + _Y + _TitlePositionY)),
                                                                                _Menu.MenuTextFontColor);
      }
      spriteBatch.End();
    }
  }
}
