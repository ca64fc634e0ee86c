using System.Collections.Generic;

namespace XnInSightFramework
{
    /// <summary>
    /// Holds every game state by name and switches the active one. Each state registers itself from
    /// its constructor.
    /// </summary>
    public class GameStateManager
    {
        private static GameStateManager Instance;

        private Dictionary<string, GameState> _gameStates = new Dictionary<string, GameState>();
        private GameState _activeGameState;
        private MainmenuState _mainmenu;
        private GamePlayState _gamePlay;

        public static GameStateManager getInstance()
        {
            if (Instance == null)
                Instance = new GameStateManager();
            return Instance;
        }

        private GameStateManager() { }

        /// <summary>
        /// A duplicate name throws. The menu and the gameplay state are also kept by their kind.
        /// </summary>
        public void addGameState(string name, GameState state)
        {
            _gameStates.Add(name, state);
            if (state is MainmenuState)
                _mainmenu = (MainmenuState)state;
            if (state is GamePlayState)
                _gamePlay = (GamePlayState)state;
        }

        public GameState getGameState(string name)
        {
            return _gameStates[name];
        }

        public IEnumerable<GameState> GameStates
        {
            get { return _gameStates.Values; }
        }

        public MainmenuState Mainmenu
        {
            get { return _mainmenu; }
        }

        public GamePlayState GamePlay
        {
            get { return _gamePlay; }
        }

        /// <summary>
        /// Leaves the old state, unloading it unless it is held in memory, then loads the new one
        /// when needed and enters it.
        /// </summary>
        public GameState ActiveGameState
        {
            get { return _activeGameState; }
            set
            {
                if (_activeGameState != null)
                {
                    _activeGameState.Leave();
                    _activeGameState.IsDrawnEveryFrame = false;
                    if (!_activeGameState.HoldInMemory)
                        _activeGameState.UnloadContent();
                }
                _activeGameState = value;
                if (_activeGameState == null)
                    return;
                if (_activeGameState.Status == GameState.State.notLoaded)
                    _activeGameState.LoadContent();
                _activeGameState.IsDrawnEveryFrame = true;
                _activeGameState.Enter();
            }
        }
    }
}
