/*
 * Drives one shared running game through a whole two-player match, with player one on the SDL
 * virtual pad and player two on the keyboard. It checks the menu, driving, hits, kills, winning,
 * pausing, sniffing and firing. The ByName orderer runs the facts alphabetically and test
 * parallelization is off, so each test starts from whatever state the previous one left, and the
 * menu test builds the match the later ones play in. Press holds a pad button for one frame and
 * Key injects one keyboard frame. Pad.Axis holds an axis until it is set again, so every test
 * releases what it pulls. Shoot skips the trigger and places a shell straight at a target.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using XnInSightFramework;

namespace TankDogs.Tests
{
    /// <summary>
    /// One match from the main menu on, two players: player one on the virtual pad, player two
    /// on the keyboard. The steps run in the order of their names.
    /// </summary>
    public class MatchTests
    {
        /// <summary>
        /// Frames(0) runs no frame, but touching Play runs its static constructor first, which
        /// creates the game and the pad and shrinks the window to 480 by 270.
        /// </summary>
        public MatchTests()
        {
            // Starts the game before a test touches its singletons.
            Play.Frames(0);
        }

        /// <summary>
        /// Fires one of the shooter's projectiles at the target without using the trigger, then
        /// gives it eight frames to arrive; the tests expect a hit.
        /// </summary>
        static void Shoot(Player shooter, Player target)
        {
            // Aims 12 units above the target's position rather than at its base.
            Vector3 at = target.PlayerPosition + new Vector3(0, 12, 0);
            // Starts the shell 60 units along +Z from that point and sends it along -Z, straight
            // into the target.
            shooter.PlayerTank.Weapon.Projectiles.Fire(at + new Vector3(0, 0, 60), new Vector3(0, 0, -1));
            Play.Frames(8);
        }

        /// <summary>
        /// Turns a health value into the number of life-ring segments the tank should show,
        /// treating TankHealth as the full ring.
        /// </summary>
        static int Segments(float health, Player p)
        {
            // Rounds up, so any health left above zero still shows a segment; for example, with 18
            // segments, TankHealth 100 and health 90, this gives ceil(16.2) = 17.
            return (int)Math.Ceiling(p.PlayerTank.LifeRing.MaxSegments * health / p.PlayerTank.TankHealth);
        }

        [Fact]
        public void A_MenuChoicesBuildTheTanks()
        {
            // The shared game must still be on the main menu, so this test has to run first.
            Assert.Same(GameStateManager.getInstance().Mainmenu, GameStateManager.getInstance().ActiveGameState);
            Assert.Equal(2, ControlManager.getInstance().NumberOfPlayers);
            // Winning score 50 -> 75 -> 25, then Continue.
            Play.Press(Pad.Right); Play.Press(Pad.Right); Play.Press(Pad.Down); Play.Press(Pad.A);
            // Player one: brown dog, chains, ready.
            Play.Press(Pad.Right); Play.Press(Pad.Down); Play.Press(Pad.Right); Play.Press(Pad.Down); Play.Press(Pad.A);
            // The game stays on the menu while player two is not yet ready.
            Assert.Same(GameStateManager.getInstance().Mainmenu, GameStateManager.getInstance().ActiveGameState);
            // Player two keeps the defaults and gets ready on the keyboard.
            Play.Key(Keys.Down); Play.Key(Keys.Down); Play.Key(Keys.Enter);
            // Two frames let the menu hand over to game play once both players are ready.
            Play.Frames(2);

            MenuSelections selections = GameStateManager.getInstance().Mainmenu.MenuSelections;
            // The active state is now the play state that every later test reads through
            // Play.State.
            Assert.Same(Play.State, GameStateManager.getInstance().ActiveGameState);
            Assert.Equal(25, selections.IntProperties["WinCrit"]);
            Assert.Equal("Brown", selections.StringProperties["One-DogColor"]);
            Assert.IsType<Chains>(Play.Players[0].PlayerTank.Chassis);
            // Player two kept the default, which builds a Buggy chassis.
            Assert.IsType<Buggy>(Play.Players[1].PlayerTank.Chassis);
        }

        [Fact]
        public void B_MatchStartsWithTanksAtSpawnPoints()
        {
            for (int i = 0; i < 2; i++)
            {
                SpawnPoint spawn = Play.State.CurrentLevel.SpawnPoints[i];
                Assert.True(Play.Players[i].PlayerTank.IsAlive);
                // Only X and Z are compared, to one decimal place; the height after spawning is
                // not checked here.
                Assert.Equal(spawn.Position.X, Play.Players[i].PlayerPosition.X, 1);
                Assert.Equal(spawn.Position.Z, Play.Players[i].PlayerPosition.Z, 1);
                Assert.Equal(0, Play.Match.Scores[i]);
                // Eighteen segments is a full life ring, which the later tests use as their
                // baseline.
                Assert.Equal(18, Play.Players[i].PlayerTank.LifeRing.SegmentsToDraw);
            }
        }

        [Fact]
        public void C_DrivingMovesTheTankOnTheGround()
        {
            Vector3 start = Play.Players[0].PlayerPosition;
            // Full deflection on the left stick's Y axis drives the tank for 20 frames.
            Play.Pad.Axis(Pad.LeftY, -32767);
            Play.Frames(20);
            Play.Pad.Axis(Pad.LeftY, 0);
            // The stick is centred and one more frame runs so the position is read after input has
            // stopped.
            Play.Frames(1);
            Vector3 end = Play.Players[0].PlayerPosition;
            // Distance is measured on the ground plane only; the message reports the displacement
            // if the check fails.
            Assert.True(Vector2.Distance(new Vector2(start.X, start.Z), new Vector2(end.X, end.Z)) > 20, "moved " + (end - start));
            Assert.Equal(0, end.Y, 1);
        }

        [Fact]
        public void D_AHitCostsHealth()
        {
            Player shooter = Play.Players[0], target = Play.Players[1];
            Shoot(shooter, target);
            // The expected health is one hit's damage divided by the target's defense, subtracted
            // from TankHealth.
            float health = target.PlayerTank.TankHealth - shooter.PlayerTank.TankDamage / target.PlayerTank.TankDefense;
            Assert.Equal(Segments(health, target), target.PlayerTank.LifeRing.SegmentsToDraw);
            Assert.True(target.PlayerTank.LifeRing.SegmentsToDraw < 18);
            // Slot 0 is the one that Shoot's Fire call used, and it is free again after the hit.
            Assert.False(shooter.PlayerTank.Weapon.Projectiles.ProjectileActives[0]);
        }

        [Fact]
        public void E_AKillScoresAndRespawns()
        {
            Player shooter = Play.Players[0], target = Play.Players[1];
            // Shoots at most ten times and stops as soon as the target dies, so the loop cannot
            // run forever if hits stop registering.
            for (int shot = 0; shot < 10 && target.PlayerTank.IsAlive; shot++)
                Shoot(shooter, target);
            Assert.False(target.PlayerTank.IsAlive);
            Assert.Equal(1, Play.Match.Scores[0]);
            // A dead tank may not fire.
            Assert.False(Play.Match.PlayerAllowedToShot(target));

            // Waits up to 400 frames for the respawn instead of assuming a fixed delay.
            for (int i = 0; i < 400 && !target.PlayerTank.IsAlive; i++)
                Play.Frames(1);
            Assert.True(target.PlayerTank.IsAlive);
            Assert.Equal(18, target.PlayerTank.LifeRing.SegmentsToDraw);
        }

        [Fact]
        public void F_ReachingTheWinningScoreEndsTheMatchWithTheWinnersLayout()
        {
            // Back to the menu and into a new match that one kill wins.
            GameStateManager.getInstance().ActiveGameState = GameStateManager.getInstance().Mainmenu;
            // The winning score is lowered to one kill while the menu is active, then the play
            // state is reactivated.
            GameStateManager.getInstance().Mainmenu.MenuSelections.IntProperties["WinCrit"] = 1;
            GameStateManager.getInstance().ActiveGameState = Play.State;
            // Two frames let the new match set up before the players are read.
            Play.Frames(2);
            // Roles are swapped, so player two now scores.
            Player shooter = Play.Players[1], target = Play.Players[0];
            int equalWidth = shooter.PlayerScreen.Width;
            // Before the win, the two split-screen views share the width equally.
            Assert.Equal(equalWidth, target.PlayerScreen.Width);

            for (int shot = 0; shot < 10 && target.PlayerTank.IsAlive; shot++)
                Shoot(shooter, target);
            Assert.True(Play.Match.WinningCondition);
            // After the win the winner's view grows and the loser's shrinks, so the layout changes
            // with the result.
            Assert.True(shooter.PlayerScreen.Width > equalWidth);
            Assert.True(target.PlayerScreen.Width < equalWidth);
            Assert.False(Play.Match.PlayerAllowedToShot(shooter));
        }

        [Fact]
        public void G_RestartFromThePauseMenuResetsTheMatch()
        {
            // Back opens player two's pause menu; Restart is its second entry.
            Play.Key(Keys.Escape);
            Assert.True(Play.State.Pause);
            // Down then Enter selects Restart, the second entry of player two's pause menu.
            Play.Key(Keys.Down); Play.Key(Keys.Enter);
            Play.Frames(1);

            Assert.False(Play.Match.WinningCondition);
            Assert.Equal(new[] { 0, 0 }, Play.Match.Scores);
            // Restart brings back the equal split-screen widths that the win in the previous test
            // changed.
            Assert.Equal(Play.Players[0].PlayerScreen.Width, Play.Players[1].PlayerScreen.Width);
            Assert.True(Play.Players[0].PlayerTank.IsAlive && Play.Players[1].PlayerTank.IsAlive);
            // The menu stays open after Restart; Back closes it.
            Play.Key(Keys.Escape);
            Assert.False(Play.State.Pause);
        }

        [Fact]
        public void H_PauseBlocksDrivingAndFiring()
        {
            Play.Key(Keys.Escape);
            // Escape pauses the game; the pad input below must then change nothing.
            Assert.True(Play.State.Pause);
            Vector3 start = Play.Players[0].PlayerPosition;
            Play.Pad.Axis(Pad.LeftY, -32767);
            Play.Pad.Axis(Pad.RightTrigger, Pad.TriggerPulled);
            Play.Frames(10);
            Play.Pad.Axis(Pad.LeftY, 0);
            Play.Pad.Axis(Pad.RightTrigger, Pad.TriggerReleased);
            Play.Frames(1);
            // The position must match exactly, so not even a small drift is allowed while paused.
            Assert.Equal(start, Play.Players[0].PlayerPosition);
            Assert.DoesNotContain(true, Play.Players[0].PlayerTank.Weapon.Projectiles.ProjectileActives);

            Play.Key(Keys.Escape);
            Assert.False(Play.State.Pause);
        }
    
        [Fact]
        public void I_SniffingBringsTheCameraCloserAndStopsFiring()
        {
            Player sniffer = Play.Players[0];
            // Thirty frames let the camera settle before its normal distance is taken as the
            // baseline.
            Play.Frames(30);
            float distance = sniffer.RelativeCamDistance;
            // Holding the left trigger starts sniffing.
            Play.Pad.Axis(Pad.LeftTrigger, Pad.TriggerPulled);
            Play.Frames(30);
            Assert.True(sniffer.IsSniffing);
            Assert.True(sniffer.RelativeCamDistance < distance);

            // The right trigger is pulled during sniffing; no shell may leave.
            Play.Pad.Axis(Pad.RightTrigger, Pad.TriggerPulled);
            Play.Frames(5);
            Play.Pad.Axis(Pad.RightTrigger, Pad.TriggerReleased);
            Play.Frames(2);
            Assert.DoesNotContain(true, sniffer.PlayerTank.Weapon.Projectiles.ProjectileActives);
            Play.Pad.Axis(Pad.LeftTrigger, Pad.TriggerReleased);
            Play.Frames(2);
            // Releasing the left trigger ends sniffing two frames later.
            Assert.False(sniffer.IsSniffing);
        }

        [Fact]
        public void J_SpectatorCameraPausesPlayUntilToggledBack()
        {
            Play.Key(Keys.C);
            Assert.True(Play.State.Pause);
            // With the spectator camera on, the mouse lock is off.
            Assert.True(ControlManager.getInstance().MouseLock == false);
            Play.Key(Keys.C);
            Assert.False(Play.State.Pause);
        }
    
        [Fact]
        public void K_TheTriggerFiresAShellFromTheCannon()
        {
            Projectiles shells = Play.Players[0].PlayerTank.Weapon.Projectiles;
            // Forty frames run before the muzzle position is read.
            Play.Frames(40);
            Vector3 muzzle = Play.Players[0].PlayerTank.Weapon.FirePosition;
            Play.Pad.Axis(Pad.RightTrigger, Pad.TriggerPulled);
            Play.Frames(1);
            Play.Pad.Axis(Pad.RightTrigger, Pad.TriggerReleased);
            Play.Frames(1);
            // Finds the first slot holding a shell in flight; IndexOf returns -1 if there is none.
            int fired = Array.IndexOf(shells.ProjectileActives, true);
            Assert.True(fired >= 0, "no shell in flight");
            // Active slots equal all slots minus inactive ones, and this count must be exactly
            // one.
            Assert.Equal(1, shells.ProjectileActives.Length - Array.FindAll(shells.ProjectileActives, a => !a).Length);
            // Two frames after the pull, the shell must be more than half of Speed away from the
            // muzzle.
            Assert.True(Vector3.Distance(muzzle, shells.ProjectilePositions[fired]) > shells.Speed / 2);
        }
    }
}
