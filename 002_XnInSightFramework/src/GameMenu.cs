/*
 * Shows a navigable menu tree: a root GameMenuPoint holds entries that may themselves hold
 * entries, _ActiveMenuPoint is the level on screen and _IndexOfSelectedElement its highlighted
 * entry. Show attaches handlers to a ControlUnit's events and Hide detaches them; each handler
 * reacts only to a button release and only while InputEnabled is true. Up and Down cycle through
 * the level while skipping graphic and disabled entries, A opens a submenu or activates an entry,
 * and Back climbs to the parent or, at the root, raises OnMainMenuBack. Draw paints an optional
 * full-screen image, a translucent panel in base-resolution coordinates converted to window
 * pixels, and then the active level's entries.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System;
using System.Collections.Generic;
using System.Linq;

namespace XnInSightFramework
{
    public class GameMenu
    {
        #region Properties

        /// <summary>
        /// X-Position auf der Bildschirmfläche
        /// </summary>
        private int _X;
        /// <summary>
        /// Y-Position auf der Bildschirmfläche
        /// </summary>
        private int _Y;
        /// <summary>
        /// X-Ausdehnung
        /// </summary>
        private int _Width;
        /// <summary>
        /// Y-Ausdehnung
        /// </summary>
        private int _Height;

        /// <summary>
        /// The root has empty text and is never drawn itself; only the entries of the active level
        /// are listed.
        /// </summary>
        private GameMenuPoint _MainMenu;      
        private GameMenuPoint _ActiveMenuPoint;

        /// <summary>
        /// Der Font, mit welchem die Menüeinträge dargestellt werden
        /// </summary>
        private SpriteFont _MenuTextFont;
        /// <summary>
        /// Farbe der Schrift der Einträge, falls sie nicht ausgewählt werden
        /// </summary>
        private Color _MenuTextFontColor;
        /// <summary>
        /// Selbstredend
        /// </summary>
        private Color _MenuTextFontColorSelected;

        /// <summary>
        /// Drawn full-screen behind the panel only when non-null.
        /// </summary>
        private Texture2D _BackgroundImage;
        private Texture2D _MenuBackground;

        private bool _Visible;

        public event EventHandler OnShow;
        public event EventHandler OnHide;
        public event EventHandler OnMainMenuBack;

        /// <summary>
        /// Index into _ActiveMenuPoint.Entries; it is recomputed whenever the active level changes.
        /// </summary>
        private int _IndexOfSelectedElement;

        /// <summary>
        /// Assigned by Show and kept after Hide; ControllingPlayer compares against it.
        /// </summary>
        private ControlUnit _UserControl;

        private Effect _DrawScreenQuad;

        protected bool _FixedSize;

        private bool _inputEnabled = true;
        public bool InputEnabled
        {
            get { return _inputEnabled; }
            // Enabling input sets IsActivated to false on each direct entry of the root only;
            // disabling leaves the entries as they are.
            set
            {
                _inputEnabled = value;
                if (_inputEnabled)
                {
                    foreach (GameMenuPoint entry in _MainMenu.Entries)
                    {
                        entry.IsActivated = false;
                    }
                }
            }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Konstruktor, der Font-Informationen mit geladen werden und eine Grundskalierung stattfindet
        /// </summary>
        public GameMenu()
        {
            _X = 0;
            _Y = 0;
            // Default size is a third of the base width and two thirds of the base height;
            // 1280×720 gives 426×480.
            _Width = XnInSightGame.GetInstance().BaseWidth / 3;
            _Height = (int)(XnInSightGame.GetInstance().BaseHeight / 1.5f);

            _MenuTextFont = XnInSightGame.GetInstance().EmbeddedContent.Load<SpriteFont>("F_Menu");
            _MenuTextFontColor = new Color(0.12f, 0.12f, 0.12f, 0.8f);
            _MenuTextFontColorSelected = new Color(1.0f, 1.0f, 1.0f, 0.8f);

            // A single translucent dark pixel that Draw stretches over the panel rectangle.
            _MenuBackground = new Texture2D(XnInSightGame.GetInstance().GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
            _MenuBackground.SetData(new Color[] { new Color(0.2f, 0.2f, 0.2f, 0.8f) });

            _DrawScreenQuad = XnInSightGame.GetInstance().EmbeddedContent.Load<Effect>("DrawScreenQuad");

            _MainMenu = new GameMenuPoint(this,"");
            
            _ActiveMenuPoint = _MainMenu;
            _IndexOfSelectedElement = 0;
        }

        void UserControl_onDown(object sender, InputEventArgs ie)
        {
            if (ie.state != InputState.Released || !_inputEnabled)
                return;

            // Cyclic step: with 4 entries index 3 wraps to 0; the loop needs at least one
            // selectable entry in the level to end.
            _IndexOfSelectedElement = (_IndexOfSelectedElement + 1) % _ActiveMenuPoint.Entries.Count;
            while (_ActiveMenuPoint.Entries[_IndexOfSelectedElement] is GameMenuPointGraphic || _ActiveMenuPoint.Entries[_IndexOfSelectedElement].Disabled)
            {
                _IndexOfSelectedElement = (_IndexOfSelectedElement + 1) % _ActiveMenuPoint.Entries.Count;
            }

            _ActiveMenuPoint.Entries[_IndexOfSelectedElement].Select();
        }

        void UserControl_onUp(object sender, InputEventArgs ie)
        {
            if (ie.state != InputState.Released || !_inputEnabled)
                return;

            // Count is added before subtracting 1 because C# % keeps the sign; index 0 with 4
            // entries becomes (0 + 3) % 4 = 3.
            _IndexOfSelectedElement = (_IndexOfSelectedElement + _ActiveMenuPoint.Entries.Count - 1) % _ActiveMenuPoint.Entries.Count;
            while (_ActiveMenuPoint.Entries[_IndexOfSelectedElement] is GameMenuPointGraphic || _ActiveMenuPoint.Entries[_IndexOfSelectedElement].Disabled)
            {
                _IndexOfSelectedElement = (_IndexOfSelectedElement + _ActiveMenuPoint.Entries.Count - 1) % _ActiveMenuPoint.Entries.Count;
            }

            _ActiveMenuPoint.Entries[_IndexOfSelectedElement].Select();
        }


        void UserControl_onLeft(object sender, InputEventArgs ie)
        {
            if (ie.state != InputState.Released || !_inputEnabled)
                return;

            // What left and right do is up to the selected entry's own ChooseLeft and ChooseRight.
            _ActiveMenuPoint.Entries[_IndexOfSelectedElement].ChooseLeft();
        }

        void UserControl_onRight(object sender, InputEventArgs ie)
        {
            if (ie.state != InputState.Released || !_inputEnabled)
                return;

            _ActiveMenuPoint.Entries[_IndexOfSelectedElement].ChooseRight();
        }

        void UserControl_onA(object sender, InputEventArgs ie)
        {
            if (ie.state != InputState.Released || !_inputEnabled)
                return;

            // Choosers are activated in place and never opened as a submenu.
            if (_ActiveMenuPoint.Entries[_IndexOfSelectedElement] is GameMenuPointChooser)
            {
                _ActiveMenuPoint.Entries[_IndexOfSelectedElement].Activate();
                return;
            }

            GameMenuPoint newMenuPoint = _ActiveMenuPoint.Entries[_IndexOfSelectedElement];
            // An entry with children becomes the active level; Activate is then called either way,
            // after the switch.
            if (newMenuPoint.Entries.Count != 0)
            {
                _ActiveMenuPoint = newMenuPoint;
                _IndexOfSelectedElement = 0;
                // As in Show, the selection moves on to the first selectable entry.
                while (_ActiveMenuPoint.Entries[_IndexOfSelectedElement] is GameMenuPointGraphic || _ActiveMenuPoint.Entries[_IndexOfSelectedElement].Disabled)
                    _IndexOfSelectedElement = (_IndexOfSelectedElement + 1) % _ActiveMenuPoint.Entries.Count;
            }

            newMenuPoint.Activate();
        }

        /// <summary>
        /// Zurück im Menü -> wird benötigt, wenn mit Tastatur navigiert wird
        /// Auch hier das Back durchreichen -Nutzer muss entscheiden können
        /// </summary>
        void UserControl_onBack(object sender, InputEventArgs ie)
        {
            if (ie.state != InputState.Released || !_inputEnabled)
                return;

            // At the root Back changes nothing itself; raising the event lets user code decide,
            // for example to hide the menu.
            if (_ActiveMenuPoint == _MainMenu)
            {
                if (OnMainMenuBack != null)
                {
                    OnMainMenuBack(this, null);
                }
                
                return;
            }

            // The index is taken before switching so the entry that led into the submenu is
            // highlighted again.
            int indexToSelect = _ActiveMenuPoint.Parent.Entries.IndexOf(_ActiveMenuPoint);
            _ActiveMenuPoint = _ActiveMenuPoint.Parent;
            _IndexOfSelectedElement = indexToSelect;
        }

        /// <summary>
        /// Fügt das Menü beziehungsweise das angegebene Playercontrol dem InputHandler hinzu
        /// </summary>
        public virtual void Show(ControlUnit playerControls)
        {
            // Repeated Show calls while visible are ignored, so handlers are never attached twice;
            // OnShow fires before they are attached.
            if (!_Visible)
            {
                if (OnShow != null)
                {
                    OnShow(this, null);
                }

                _Visible = true;

                _UserControl = playerControls;
                _UserControl.onUp += UserControl_onUp;
                _UserControl.onDown += UserControl_onDown;
                _UserControl.onLeft += UserControl_onLeft;
                _UserControl.onRight += UserControl_onRight;
                _UserControl.onA += UserControl_onA;
                _UserControl.onBack += UserControl_onBack;

                // Level and index survive from the last showing; the selection only moves forward
                // to the next selectable entry.
                while (_ActiveMenuPoint.Entries[_IndexOfSelectedElement] is GameMenuPointGraphic || _ActiveMenuPoint.Entries[_IndexOfSelectedElement].Disabled)
                {
                    _IndexOfSelectedElement = (_IndexOfSelectedElement + 1) % _ActiveMenuPoint.Entries.Count;
                }
            }
        }

        /// <summary>
        /// Entfernung aus dem InputHendler
        /// </summary>
        public virtual void Hide()
        {
            // Detaches from the same ControlUnit that Show stored, so the events must stay on that
            // object.
            if (_Visible)
            {
                if (OnHide != null)
                {
                    OnHide(this, null);
                }

                _Visible = false;

                _UserControl.onUp -= UserControl_onUp;
                _UserControl.onDown -= UserControl_onDown;
                _UserControl.onLeft -= UserControl_onLeft;
                _UserControl.onRight -= UserControl_onRight;
                _UserControl.onA -= UserControl_onA;
                _UserControl.onBack -= UserControl_onBack;
            }
        }

        public void AddSubMenuPoint(GameMenuPoint MenuPointToAdd)
        {
            // New entries always go to the root level.
            _MainMenu.AddSubMenuPoint(MenuPointToAdd);
        }

        public void LoadContent()
        {
            _MainMenu.LoadContent();
        }

        /// <summary>
        /// Zuständlg für die eigentliche Darstellung auf der Renderfläche
        /// </summary>
        public void Draw()
        {
            if (!_Visible)
                return;

            GraphicsDevice device = XnInSightGame.GetInstance().GraphicsDevice;
            // Drawing uses the whole window regardless of the viewport left by earlier rendering.
            device.Viewport = XnInSightGame.GetInstance().FullWindowViewport;

            //2D -SpriteBatch
            // With One/Zero blending, the background quad overwrites what lies under it.
            // SpriteBatch.Begin sets its own blend states for the panel.
            device.BlendState = BlendState.Opaque;

            if (_BackgroundImage != null)
            {
                _DrawScreenQuad.Parameters["InputTexture"].SetValue(_BackgroundImage);
                XnGraphicsHelper.DrawFullScreenQuad(_DrawScreenQuad);
            }

            SpriteBatch sb = XnInSightGame.GetInstance().GlobalSpriteBatch;
            
            sb.Begin();
            // BaseWidthToWindow and BaseHeightToWindow turn base-resolution coordinates into
            // window pixels, so the panel scales with the window.
            sb.Draw(_MenuBackground,
                new Rectangle(XnInSightGame.GetInstance().BaseWidthToWindow(_X), XnInSightGame.GetInstance().BaseHeightToWindow(_Y),
                    XnInSightGame.GetInstance().BaseWidthToWindow(_Width), XnInSightGame.GetInstance().BaseHeightToWindow(_Height)), Color.White);
            sb.End();

            // Each entry draws itself; the flag tells it whether it is the highlighted one.
            for (int i = 0; i < _ActiveMenuPoint.Entries.Count; i++)
            {
                if (i == _IndexOfSelectedElement)
                {
                    _ActiveMenuPoint.Entries[i].Draw(true);
                }
                else
                {
                    _ActiveMenuPoint.Entries[i].Draw(false);
                }
            }
        }

        #endregion

        #region Properties
        /// <summary>
        /// Alle Menüeinträge die direkt im Hauptmenü vorhanden sind
        /// </summary>
        public List<GameMenuPoint> Entries
        {
            // Returns the root's own list, so changes to it change the menu directly.
            get { return _MainMenu.Entries; }
        }

        /// <summary>
        /// Gibt an, ob das Menü dargestellt wird
        /// </summary>
        public bool Visible
        {
            get { return _Visible; }
        }

        /// <summary>
        /// X-Position auf der Renderfläche
        /// </summary>
        public int X
        {
            get { return _X; }
            set { _X = value; }
        }

        /// <summary>
        /// Y-Position auf der Renderfläche
        /// </summary>
        public int Y
        {
            get { return _Y; }
            set { _Y = value; }
        }

        /// <summary>
        /// X-Ausdehnung des Menüs
        /// </summary>
        public int Width
        {
            get { return _Width; }
            set { _Width = value; }
        }

        /// <summary>
        /// Y-Ausdehnung des Menüs
        /// </summary>
        public int Height
        {
            get { return _Height; }
            set { _Height = value; }
        }

        /// <summary>
        /// Der Font, mit welchem die Menüeinträge dargestellt werden
        /// </summary>
        public SpriteFont MenuTextFont
        {
            get { return _MenuTextFont; }
            set { _MenuTextFont = value; }
        }

        /// <summary>
        /// Farbe der Schrift der Einträge, falls sie nicht ausgewählt werden
        /// </summary>
        public Color MenuTextFontColor
        {
            get { return _MenuTextFontColor; }
            set { _MenuTextFontColor = value; }
        }

        /// <summary>
        /// Selbstredend
        /// </summary>
        public Color MenuTextFontColorSelected
        {
            get { return _MenuTextFontColorSelected; }
            set { _MenuTextFontColorSelected = value; }
        }

        public bool FixedSize
        {
            get { return _FixedSize; }
            set { _FixedSize = value; }
        }

        /// <summary>
        /// Looks through player indices 0 to NumberOfPlayers-1 for the control unit equal to
        /// _UserControl and returns null when none matches; _UserControl is dereferenced, so Show
        /// must have run first.
        /// </summary>
        public PlayerIndex? ControllingPlayer
        {
            get
            {
                ControlManager cm = ControlManager.getInstance();
                
                for(int i = 0; i < cm.NumberOfPlayers; i++)
                {
                    if(_UserControl.Equals(cm.PlayerControls((PlayerIndex)i)))
                    {
                        return (PlayerIndex)i;
                    }
                }

                return null;
            }
        }
        #endregion
    }
}
