/*
 * Checks GameStateManager switching: states load and become active, and leaving a state unloads it
 * unless HoldInMemory is set. It also checks that pausing the active state stops the particle
 * manager from ageing particles during real game frames. Each test clears the active state when
 * done, because the manager is shared.
 */
using Xunit;

namespace XnInSightFramework.Tests
{
    public class StateTests : GameTest
    {
        [Fact]
        public void SwitchingLoadsEntersLeavesAndUnloads()
        {
            Scene.State first = new Scene.State(Scene.Name());
            Scene.State second = new Scene.State(Scene.Name());
            second.HoldInMemory = true;
            GameStateManager manager = GameStateManager.getInstance();
            Assert.Same(first, manager.getGameState(first.Name));

            manager.ActiveGameState = first;
            Assert.Equal(GameState.State.active, first.Status);
            Assert.True(first.IsDrawnEveryFrame);

            manager.ActiveGameState = second;
            // first is not held in memory, so leaving it unloads it and it stops being drawn every
            // frame.
            Assert.Equal(GameState.State.notLoaded, first.Status);
            Assert.False(first.IsDrawnEveryFrame);
            Assert.Equal(GameState.State.active, second.Status);

            // Coming back loads first a second time. second, held in memory, only goes inactive
            // and is never unloaded.
            manager.ActiveGameState = first;
            Assert.Equal(GameState.State.inactive, second.Status);
            Assert.Equal(2, first.Loads);
            Assert.Equal(1, second.Loads);
            Assert.Equal(0, second.Unloads);
            manager.ActiveGameState = null;
        }

        [Fact]
        public void PausedStateStopsParticlesAgeing()
        {
            Scene.State state = new Scene.State(Scene.Name());
            GameStateManager.getInstance().ActiveGameState = state;
            ParticleTests.Puffs puffs = new ParticleTests.Puffs();
            puffs.AddParticle(Microsoft.Xna.Framework.Vector3.Zero, Microsoft.Xna.Framework.Vector3.Zero);
            state.Pause = true;
            // The ninety frames that leave the particle alive while paused are expected to outlast
            // its one-second life once the state runs again.
            for (int i = 0; i < 90; i++) GameFixture.Game.RunOneFrame();
            Assert.Equal(1, puffs.ParticleCount);
            state.Pause = false;
            for (int i = 0; i < 90; i++) GameFixture.Game.RunOneFrame();
            Assert.Equal(0, puffs.ParticleCount);
            GameStateManager.getInstance().ActiveGameState = null;
            ParticleSystemManager.GetInstance().Clear();
        }
    }
}
