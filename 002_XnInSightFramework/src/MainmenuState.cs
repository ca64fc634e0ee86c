/*
 * A menu state that works in a fixed 1920 by 1280 base resolution. It derives its scale to the
 * back buffer and publishes that base size in MenuSelections, where other states' resize handlers
 * read it.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework
{
    public class MainmenuState : GameState
    {
        protected Dictionary<string, Texture2D> _MenuGraphics;
        protected MenuSelections _MenuSelections;

        protected int xSize = 1920; // resolution width for menustate
        protected int ySize = 1280; // resolution height for menu state

        public MainmenuState(string name, GameStateManager gameStateManager) : base(name, gameStateManager)
        {
            _MenuGraphics = new Dictionary<string, Texture2D>();
        }

        /// <summary>
        /// MenuSelections and its xSize and ySize entries are built before base.Initialize, because
        /// the resize handler added there reads them. For example, a back buffer 1280 wide gives
        /// _xScale 1280/1920 ≈ 0.667.
        /// </summary>
        public override void Initialize()
        {
            ControlManager.getInstance();

            _xScale = ((float)XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferWidth / xSize);
            _yScale = ((float)XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferHeight / ySize);  // scale to change from base coordinate system to window coordiante system

            _MenuSelections = new MenuSelections();
            _MenuSelections.IntProperties.Add("xSize", xSize);
            _MenuSelections.IntProperties.Add("ySize", ySize);

            base.Initialize();
        }

        public MenuSelections MenuSelections
        {
            get { return _MenuSelections; }
        }
    }
}
