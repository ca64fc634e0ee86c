using Microsoft.Xna.Framework;
using Xunit;
using XnInSightFramework;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XnInSightFramework.Tests
{
    /// <summary>
    /// One real game for the whole run (the framework's classes are singletons), started under
    /// Xvfb and stepped one frame.
    /// </summary>
    /// <summary>
    /// Base of every test class: the game is started before the first test touches the framework.
    /// </summary>
    public abstract class GameTest
    {
        protected GameTest()
        {
            System.GC.KeepAlive(GameFixture.Game);
        }
    }

    public class GameFixture
    {
        public static readonly XnInSightGame Game = Start();

        static XnInSightGame Start()
        {
            XnInSightGame game = new XnInSightGame();
            game.RunOneFrame();
            return game;
        }
    }
}
