using Microsoft.Xna.Framework;
using Xunit;

namespace XnInSightFramework.Tests
{
    public class PickingTests : GameTest
    {
        [Fact]
        public void CursorRayPicksTheNearestModelSurface()
        {
            Entity near = Scene.Entity("sphere", 50, new Vector3(0, 0, 0));
            Entity far = Scene.Entity("sphere", 50, new Vector3(0, 0, -400));
            BoundingVolumeList pickable = new BoundingVolumeList();
            pickable.Add(far.BoundingVolume);
            pickable.Add(near.BoundingVolume);
            StaticCam cam = Scene.Camera(new Vector3(0, 0, 300), Vector3.Zero);
            Cursor cursor = new Cursor(null, cam, Color.White, new Vector2(cam.Viewport.Width / 2, cam.Viewport.Height / 2));
            cursor.Update(0);

            RayCastResult result = RayCasting.Pick(pickable, cam, cursor, TestCorrectness.Triangle);
            Assert.Same(near, result.PickedEntity);
            Assert.Equal("Sphere", result.PickedMeshName);
            Assert.InRange(result.pickedPosition.Z, 45, 50.5f);
            Assert.True(cursor.AbovePickableObject);

            cursor.ViewportPosition = new Vector2(2, 2);
            cursor.Update(0);
            Assert.Null(RayCasting.Pick(pickable, cam, cursor, TestCorrectness.Triangle));
            Assert.False(cursor.AbovePickableObject);
        }
    }
}
