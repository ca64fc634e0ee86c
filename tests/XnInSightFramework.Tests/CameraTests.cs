/*
 * Checks the two camera kinds against a bare entity and the shared input singletons: a chase
 * camera that trails its entity at a fixed offset, and a spectator camera that moves with player
 * one's drive keys and holds the mouse lock while its controls are on.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace XnInSightFramework.Tests
{
    public class CameraTests : GameTest
    {
        [Fact]
        public void ChaseCameraSettlesBehindAndAboveItsEntity()
        {
            Entity tank = new Entity();
            tank.Initialise();
            ChaseCamera cam = new ChaseCamera(GameFixture.Game.FullWindowViewport, 45, 1, 5000, tank);
            tank.Position = new Vector3(100, 0, 0);
            // 300 steps of 0.016 s, 4.8 seconds in total, let the chase camera settle at the
            // entity plus (0, 350, 600), looking at the entity.
            for (int i = 0; i < 300; i++) cam.Update(0.016f);

            Assert.Equal(100, cam.Position.X, 0);
            Assert.Equal(350, cam.Position.Y, 0);
            Assert.Equal(600, cam.Position.Z, 0);
            Assert.Equal(new Vector3(100, 0, 0), cam.lookAt);

            tank.Position = new Vector3(300, 0, 0);
            cam.Update(0.016f);
            // Reset puts the camera straight onto the settled offset from the entity's new
            // position, with no easing.
            cam.Reset();
            Assert.Equal(new Vector3(300, 350, 600), cam.Position);
        }

        [Fact]
        public void SpectatorCameraFliesWithTheDriveKeysAndLocksTheMouse()
        {
            ControlUnit keys = ControlManager.getInstance().PlayerControls(PlayerIndex.One);
            SpectatorCamera cam = new SpectatorCamera(GameFixture.Game.FullWindowViewport, keys, 45, 1, 5000, 1, 1);
            // Creating the spectator camera turns the mouse lock on.
            Assert.True(ControlManager.getInstance().MouseLock);
            cam.Position = Vector3.Zero;
            cam.lookAt = new Vector3(0, 0, -1);
            cam.Update(0.5f);
            InputSystem.getInstance().Update(new KeyboardState(Keys.W), new MouseState());
            ControlManager.getInstance().Update(0.5f);

            // Moving speed 1 is 100 units a second; half a second forward along -Z.
            Assert.Equal(-50, cam.Position.Z, 3);
            cam.ControlEnable = false;
            Assert.False(ControlManager.getInstance().MouseLock);
            // Clears the shared keyboard state so W is not still held in later tests.
            InputSystem.getInstance().Update(new KeyboardState(), new MouseState());
        }
    }
}
