/*
 * Checks ray casting at two levels. At the top, a cursor ray through a camera must pick the
 * nearest model from a list of bounding volumes. Below that, the triangle and plane intersection
 * routines decide which hits count, by winding, by culling and by whether the hit lies ahead of
 * the ray.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace XnInSightFramework.Tests
{
    public class PickingTests : GameTest
    {
        [Fact]
        public void CursorRayPicksTheNearestModelSurface()
        {
            // Two radius-50 spheres sit on the view axis, and the far one is added first, so the
            // pick must compare distances rather than take list order.
            Entity near = Scene.Entity("sphere", 50, new Vector3(0, 0, 0));
            Entity far = Scene.Entity("sphere", 50, new Vector3(0, 0, -400));
            BoundingVolumeList pickable = new BoundingVolumeList();
            pickable.Add(far.BoundingVolume);
            pickable.Add(near.BoundingVolume);
            StaticCam cam = Scene.Camera(new Vector3(0, 0, 300), Vector3.Zero);
            // The cursor at the viewport centre looks straight at the near sphere's front, at z =
            // 50.
            Cursor cursor = new Cursor(null, cam, Color.White, new Vector2(cam.Viewport.Width / 2, cam.Viewport.Height / 2));
            cursor.Update(0);

            RayCastResult result = RayCasting.Pick(pickable, cam, cursor, TestCorrectness.Triangle);
            Assert.Same(near, result.PickedEntity);
            Assert.Equal("Sphere", result.PickedMeshName);
            // The hit must lie on the front surface. The lower bound allows for the triangles of
            // the mesh lying slightly inside the ideal sphere.
            Assert.InRange(result.pickedPosition.Z, 45, 50.5f);
            Assert.True(cursor.AbovePickableObject);

            // Near the corner the ray misses both spheres, so Pick returns null and the cursor no
            // longer reports a pickable object.
            cursor.ViewportPosition = new Vector2(2, 2);
            cursor.Update(0);
            Assert.Null(RayCasting.Pick(pickable, cam, cursor, TestCorrectness.Triangle));
            Assert.False(cursor.AbovePickableObject);
        }

        [Fact]
        public void RaysHitOnlyWhatLiesAheadOfThem()
        {
            Ray ray = new Ray(Vector3.Zero, Vector3.Forward);
            // Clockwise as seen along the ray: the front face, 10 ahead; the same triangle 10 behind.
            Vector3 top = new Vector3(0, 1, -10), right = new Vector3(1, -1, -10), left = new Vector3(-1, -1, -10);
            Vector3 topBehind = new Vector3(0, 1, 10), rightBehind = new Vector3(1, -1, 10), leftBehind = new Vector3(-1, -1, 10);
            float distance = 0;
            Vector3 position = new Vector3(), uvw = new Vector3();
            // With culling on, only this winding counts. Swapping right and left makes it a back
            // face, which is rejected until culling is off.
            Assert.True(RayCasting.PlaneIntersection(ref ray, ref top, ref right, ref left, true, ref distance, ref position, ref uvw));
            Assert.Equal(10, distance, 3);
            Assert.False(RayCasting.PlaneIntersection(ref ray, ref top, ref left, ref right, true, ref distance, ref position, ref uvw));
            Assert.True(RayCasting.PlaneIntersection(ref ray, ref top, ref left, ref right, false, ref distance, ref position, ref uvw));
            // The triangle behind the origin would be hit at a negative distance, so it is refused
            // even without culling.
            Assert.False(RayCasting.PlaneIntersection(ref ray, ref topBehind, ref rightBehind, ref leftBehind, false, ref distance, ref position, ref uvw));

            Vector3 hit, normal;
            // This overload takes a point on the plane and its normal. The upward ray meets the
            // plane y = 10 at distance 10.
            Assert.True(RayCasting.PlaneIntersection(new Ray(Vector3.Zero, Vector3.Up), new Vector3(5, 10, 5), Vector3.Down, out distance, out hit, out normal));
            Assert.Equal(10, hit.Y, 3);
        }
    }
}
