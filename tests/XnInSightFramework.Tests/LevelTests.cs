/*
 * Builds a level whose ground is the unit sphere model scaled by 1000, with its top at the origin.
 * It checks that CalculatePlayerPositioning puts a mover on the surface with the surface normal as
 * up. The mover must stay put on a slope steeper than 45 degrees, beyond the ground's edge and in
 * front of a level object. The new position and up come back through out parameters, and the bool
 * says whether ground was found.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace XnInSightFramework.Tests
{
    /// <summary>
    /// Ground following on a huge sphere: flat on top, steep on its flank, nothing beside it.
    /// </summary>
    public class LevelTests : GameTest
    {
        /// <summary>
        /// Radius 1000, centred 1000 below the origin, so the top of the sphere touches y = 0.
        /// </summary>
        static Level Hill()
        {
            Level level = new Level();
            level.AddGroundElement("Hill", Scene.Entity("sphere", 1000, new Vector3(0, -1000, 0)));
            return level;
        }

        /// <summary>
        /// A 10-unit cube centred on p, passed as the search area around the target.
        /// </summary>
        static BoundingBox Around(Vector3 p)
        {
            return new BoundingBox(p - new Vector3(5), p + new Vector3(5));
        }

        [Fact]
        public void PositionFollowsTheGroundAndItsNormal()
        {
            Vector3 position, up;
            Vector3 start = new Vector3(0, 10, 0), target = new Vector3(20, 10, 0);
            // Moving 20 along X from 10 above the top: at x = 20 the surface lies at -1000 +
            // √(1000² − 20²) ≈ -0.2. The result must therefore land just below zero, with up
            // nearly vertical.
            Assert.True(Hill().CalculatePlayerPositioning(start, Vector3.Up, target, out position, out up, 10, Around(target), 5));
            Assert.InRange(position.Y, -5, 0.1f);
            Assert.Equal(20, position.X, 1);
            Assert.True(up.Y > 0.99f);
        }

        [Fact]
        public void SteepClimbsAndMissingGroundKeepThePlace()
        {
            Level level = Hill();
            Vector3 position, up;
            // On the sphere 62 and 60 degrees from its top, where the normal leans over 45 degrees.
            Vector3 flank = new Vector3(883, -531, 0), higher = new Vector3(866, -495, 0);
            // A move up the flank still returns true, but the position and up stay exactly as
            // given.
            Assert.True(level.CalculatePlayerPositioning(flank, Vector3.Left, higher, out position, out up, 10, Around(higher), 5));
            Assert.Equal(flank, position);
            Assert.Equal(Vector3.Left, up);

            Vector3 beside = new Vector3(5000, 0, 0);
            // Far beside the hill there is no ground under the target. The call returns false and
            // leaves the position at the start.
            Assert.False(level.CalculatePlayerPositioning(flank, Vector3.Left, beside, out position, out up, 10, Around(beside), 5));
            Assert.Equal(flank, position);
        }

        [Fact]
        public void DebugDrawingShowsTheGround()
        {
            Level level = Hill();
            StaticCam cam = Scene.Camera(new Vector3(0, 100, 300), Vector3.Zero);
            // Both debug switches are set only for this one frame and cleared right after, because
            // the game and DebugDraw are shared by all tests.
            GameFixture.Game.DebugFlag = true;
            DebugDraw.DrawModels = true;
            Color[] pixels = Scene.Render(t => { cam.Begin(); level.DrawDebugStuff(cam); });
            GameFixture.Game.DebugFlag = false;
            DebugDraw.DrawModels = false;
            int w = GameFixture.Game.GraphicsDevice.PresentationParameters.BackBufferWidth;
            int h = GameFixture.Game.GraphicsDevice.PresentationParameters.BackBufferHeight;
            // The camera looks from (0,100,300) at the origin, where the hill's top sits, so the
            // centre pixel is lit only if the debug drawing shows the ground.
            Assert.NotEqual(Color.Black, Scene.Pixel(pixels, w / 2, h / 2));
        }

        [Fact]
        public void LevelObjectsBlockTheWay()
        {
            Level level = Hill();
            // A sphere of radius 10 at (30,0,0), registered for collision tests. Its near side at
            // x = 20 lies before the target at 25.
            LevelComponent rock = new LevelComponent("sphere", TestCorrectness.ModelBox);
            rock.Model = GameFixture.Game.EmbeddedContent.Load<Microsoft.Xna.Framework.Graphics.Model>("sphere");
            rock.LoadContent(null);
            rock.WorldMatrix = Matrix.CreateScale(10);
            rock.Position = new Vector3(30, 0, 0);
            rock.BoundingVolume.UpdateBoundingVolume();
            level.AddLevelElementToCollisionTests(rock);

            Vector3 position, up, start = new Vector3(0, 0, 0), target = new Vector3(25, 0, 0);
            level.CalculatePlayerPositioning(start, Vector3.Up, target, out position, out up, 10, Around(target), 5);
            // Blocked by the rock, the mover stays at its start.
            Assert.Equal(start, position);
        }
    }
}
