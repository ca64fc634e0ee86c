using XnInSightFramework;

namespace TankDogs
{
    /// <summary>
    /// The game: the main menu and the gameplay state, starting at the main menu.
    /// </summary>
    class TDGameStateGame : XnInSightGame
    {
        public TDGameStateGame()
        {
            new Mainmenu("mainmenu", GameStateManager.getInstance());
            new TDGamePlayState("gameplay", GameStateManager.getInstance());
        }

        protected override void Initialize()
        {
            base.Initialize();
            GameStateManager.getInstance().ActiveGameState = GameStateManager.getInstance().Mainmenu;
        }
    }
}
