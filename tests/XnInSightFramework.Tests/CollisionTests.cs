/*
 * Exercises the collision layer through the PhysicManagement singleton. Rules check pairs at a set
 * rate and record hits in an intersection map that can be looked up in either order. A direct
 * Intersects call also records into that map. Disabling a volume takes it out of the map and stops
 * every test against it. The static CollisionLeftEvent fires only when a recorded pair separates.
 * Trees and lists report overlaps between their member volumes. Each test that can touch the
 * singleton ends with physics.Clear so later tests start empty.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace XnInSightFramework.Tests
{
    /// <summary>
    /// Collision rules feed the physics manager's symmetric intersection map; bounding-volume trees
    /// and lists find the overlapping volumes.
    /// </summary>
    public class CollisionTests : GameTest
    {
        /// <summary>
        /// Builds an axis-aligned cube of the given size whose low corner is at x on the X axis;
        /// Box(0, 10) spans 0 to 10 and Box(5, 10) spans 5 to 15, so the two overlap from 5 to 10.
        /// </summary>
        static XnIBoundingBox Box(float x, float size)
        {
            return new XnIBoundingBox(new Vector3(x, 0, 0), new Vector3(x + size, size, size));
        }

        [Fact]
        public void RuleRecordsAndClearsIntersectionsAtItsRate()
        {
            PhysicManagement physics = PhysicManagement.GetInstance();
            XnIBoundingBox a = Box(0, 10), b = Box(5, 10);
            // A rate of 10 means the pair is checked every 0.1 s of accumulated time.
            CollisionTestRule rule = new CollisionTestRule(a, b, TestCorrectness.ModelBox, 10);
            physics.AddCollisionTestRule(rule);

            physics.Update(0.05f);
            // After 0.05 s the rule has not checked yet, so the overlap is not recorded.
            Assert.False(physics.CheckIntersectionsExist(a));

            physics.Update(0.06f);
            // After a further 0.06 s, 0.11 s in total, the rule has checked, and the overlap is
            // recorded for both orders of the pair.
            Assert.True(physics.CheckIntersectioOfTwoBoundingVolumes(a, b));
            Assert.True(physics.CheckIntersectioOfTwoBoundingVolumes(b, a));

            b.Min = new Vector3(50, 0, 0);
            b.Max = new Vector3(60, 10, 10);
            // With b moved to 50 to 60, the next check clears the recorded pair on both sides.
            physics.Update(0.11f);
            Assert.False(physics.CheckIntersectionsExist(a));
            Assert.False(physics.CheckIntersectionsExist(b));
            physics.Clear();
        }

        [Fact]
        public void DisabledVolumeLeavesTheMapAndNeverCollides()
        {
            PhysicManagement physics = PhysicManagement.GetInstance();
            XnIBoundingBox a = Box(0, 10), b = Box(5, 10);
            Assert.True(a.Intersects(b, TestCorrectness.ModelBox));
            // The direct Intersects call alone puts the overlap into the physics map, without any
            // Update.
            Assert.True(physics.CheckIntersectionsExist(b));

            a.CollisionEnable = false;
            // Disabling a removes the pair from the map, so b no longer shows an intersection
            // either.
            Assert.False(physics.CheckIntersectionsExist(a));
            Assert.False(physics.CheckIntersectionsExist(b));
            Assert.False(physics.CheckIntersectioOfTwoBoundingVolumes(b, a));
            Assert.False(b.Intersects(a, TestCorrectness.ModelBox));

            BoundingVolumeList one = new BoundingVolumeList(), two = new BoundingVolumeList();
            one.Add(Box(0, 10));
            two.Add(Box(5, 10));
            one.CollisionEnable = false;
            // A disabled list blocks the test in both directions.
            Assert.False(one.Intersects(two, TestCorrectness.ModelBox));
            Assert.False(two.Intersects(one, TestCorrectness.ModelBox));
            physics.Clear();
        }

        [Fact]
        public void CollisionEndsOnlyForAPairThatCollided()
        {
            int ended = 0;
            AbstractBoundingVolume.CollisionLeftHandler count = (s, e) => ended++;
            // The event is static, so it is unsubscribed before the assert to keep the counter out
            // of other tests.
            AbstractBoundingVolume.CollisionLeftEvent += count;
            XnIBoundingBox a = Box(0, 10), b = Box(50, 10);
            a.Intersects(b, TestCorrectness.ModelBox);
            b.Intersects(a, TestCorrectness.ModelBox);
            // Boxes at 0 to 10 and 50 to 60 never touched, so testing them raises no leave event.
            Assert.Equal(0, ended);

            b.Min = new Vector3(5, 0, 0);
            b.Max = new Vector3(15, 10, 10);
            Assert.True(a.Intersects(b, TestCorrectness.ModelBox));
            b.Min = new Vector3(50, 0, 0);
            b.Max = new Vector3(60, 10, 10);
            b.Intersects(a, TestCorrectness.ModelBox);
            // After one overlap, moving b back out raises exactly one leave event across the two
            // calls.
            a.Intersects(b, TestCorrectness.ModelBox);
            AbstractBoundingVolume.CollisionLeftEvent -= count;
            Assert.Equal(1, ended);
            PhysicManagement.GetInstance().Clear();
        }

        [Fact]
        public void TreeFindsOverlapsInItsLeavesAndCoversThem()
        {
            BoundingVolumeTree tree = new BoundingVolumeTree();
            tree.Add(new BoundingVolumeTree(Box(0, 10)));
            tree.Add(new BoundingVolumeTree(Box(100, 10)));
            tree.UpdateBoundingVolume();

            // UpdateBoundingVolume makes the top-level box cover both leaves, from 0 to 110.
            Assert.Equal(110, tree.TopLevelBox.Max.X);
            Assert.True(tree.Intersects(Box(105, 2), TestCorrectness.ModelBox));
            // Box(50, 2) lies inside the top-level box but touches no leaf, so the leaves decide
            // the result.
            Assert.False(tree.Intersects(Box(50, 2), TestCorrectness.ModelBox));

            BoundingVolumeList list = new BoundingVolumeList();
            list.Add(Box(50, 2));
            Assert.False(tree.Intersects(list, TestCorrectness.ModelBox));
            list.Add(Box(8, 5));
            // Box(8, 5), spanning 8 to 13, overlaps the leaf from 0 to 10, so the list now hits
            // the tree.
            Assert.True(tree.Intersects(list, TestCorrectness.ModelBox));
            PhysicManagement.GetInstance().Clear();
        }

        [Fact]
        public void SphereCentreMovesTheSphere()
        {
            XnIBoundingSphere sphere = new XnIBoundingSphere(Vector3.Zero, 5);
            sphere.Center = new Vector3(100, 0, 0);
            Assert.Equal(new Vector3(100, 0, 0), sphere.Center);
            // After the move, a box 2 to 3 units from the new centre is within the radius of 5,
            // while the box at the origin is far outside.
            Assert.True(sphere.Intersects(new BoundingBox(new Vector3(97, -1, -1), new Vector3(98, 1, 1)), TestCorrectness.ModelBox));
            Assert.False(sphere.Intersects(new BoundingBox(new Vector3(-1, -1, -1), new Vector3(1, 1, 1)), TestCorrectness.ModelBox));
        }
    }
}
