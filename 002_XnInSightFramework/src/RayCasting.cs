/*
 * Ray picking. RayCastResult carries both the request (ray, correctness, camera, which extra
 * values are wanted) and the answer (hit volume, entity, mesh, triangle, position, distance,
 * barycentric weights, normal). The Pick overloads fill a request from the cursor's aiming ray and
 * pass it to a volume or collection whose Intersects returns a result or null. They then record on
 * the cursor whether anything was hit. The two PlaneIntersection helpers solve ray–triangle and
 * ray–plane hits and return distance, point and weights through parameters.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework
{
  public class RayCastResult
  {
    public AbstractBoundingVolume BoundingVolume;
    public Entity PickedEntity;
    public Model PickedModel;
    public int PickedMesh;
    public string PickedMeshName;
    public int PickedMeshPart;
    public Vector3 pickedPosition;
    public Vector3[] PickedTriangle;
    public Ray TestRay;
    /// <summary>
    /// Distance along TestRay to the hit; Pick over a list treats 0 as "no hit yet".
    /// </summary>
    public float Distance;
    public TestCorrectness Correctness;
    public AbstractCamera CameraPickedFrom;
    public Vector3 BarycentricCoordinatesUVW;
    public Vector3 InterpolatedNormal;
    public bool TriangleFrontFaceOnly = true;

    // those 2 values are called NOT at the RayCasting class but in its subclasses. So every class can decide
    // whether they need expensive approximations
    public bool NeedBarycentricCoordinates;
    public bool NeedNormal;

    /// <summary>
    /// Plain field assignment: PickedTriangle and all object references end up shared with toCopy,
    /// so later changes to the array's elements show in both results.
    /// </summary>
    public void CopyValuesFrom(RayCastResult toCopy)
    {
      BoundingVolume = toCopy.BoundingVolume;
      PickedEntity = toCopy.PickedEntity;
      PickedMesh = toCopy.PickedMesh;
      PickedMeshName = toCopy.PickedMeshName;
      PickedMeshPart = toCopy.PickedMeshPart;
      PickedModel = toCopy.PickedModel;
      pickedPosition = toCopy.pickedPosition;
      PickedTriangle = toCopy.PickedTriangle;
      Correctness = toCopy.Correctness;
      TestRay = toCopy.TestRay;
      Distance = toCopy.Distance;
      CameraPickedFrom = toCopy.CameraPickedFrom;
      BarycentricCoordinatesUVW = toCopy.BarycentricCoordinatesUVW;
      InterpolatedNormal = toCopy.InterpolatedNormal;
      TriangleFrontFaceOnly = toCopy.TriangleFrontFaceOnly;
      NeedBarycentricCoordinates = toCopy.NeedBarycentricCoordinates;
      NeedNormal = toCopy.NeedNormal;
    }
  }

  public class RayCasting
  {
    public enum PerTriangleAlgorithm { withoutNormals, withNormals }

    public static RayCastResult Pick(AbstractBoundingVolume volume, AbstractCamera PickedFrom, Cursor cursor, TestCorrectness correctness)
    {
      RayCastResult pickingValues = new RayCastResult();
      pickingValues.TestRay = cursor.AimingRay;
      pickingValues.Correctness = correctness;
      pickingValues.CameraPickedFrom = PickedFrom;
      // The volume's Intersects decides the hit and may return a different object than the
      // request; null means nothing was hit.
      pickingValues = volume.Intersects(pickingValues);

      if (pickingValues == null)
      {
        cursor.AbovePickableObject = false;
        return null;
      }
      cursor.AbovePickableObject = true;

      return pickingValues;
    }

    /// <summary>
    /// Every collection is tested with the same request, and the closest hit is copied into a
    /// separate result so that objects returned by later collections cannot overwrite it.
    /// </summary>
    public static RayCastResult Pick(List<AbstractBoundingVolumeCollection> collectionList, AbstractCamera PickedFrom, Cursor cursor, TestCorrectness correctness)
    {
      RayCastResult pickingValues = new RayCastResult();
      pickingValues.TestRay = cursor.AimingRay;
      pickingValues.Correctness = correctness;
      pickingValues.CameraPickedFrom = PickedFrom;

      RayCastResult resultingPickingValues = new RayCastResult();
      RayCastResult hit = null;
      foreach (AbstractBoundingVolumeCollection collection in collectionList)
      {
        hit = collection.Intersects(pickingValues);
        if (hit != null)
        {
          // Distance 0 doubles as "nothing kept yet". For hits at 8, then 3, then 5: 8 is copied,
          // 3 replaces it, 5 is skipped, and the result has distance 3. A hit at exactly 0 leaves
          // the sentinel, so if nothing else hits, null is returned.
          if (resultingPickingValues.Distance == 0 || resultingPickingValues.Distance > hit.Distance)
          {
            resultingPickingValues.CopyValuesFrom(hit);
          }
        }
      }
      if (resultingPickingValues.Distance == 0)
      {
        cursor.AbovePickableObject = false;
        return null;
      }
      cursor.AbovePickableObject = true;

      return resultingPickingValues;
    }

    public static RayCastResult Pick(AbstractBoundingVolumeCollection collection, AbstractCamera PickedFrom, Cursor cursor, TestCorrectness correctness)
    {
      RayCastResult pickingValues = new RayCastResult();
      pickingValues.TestRay = cursor.AimingRay;
      pickingValues.Correctness = correctness;
      pickingValues.CameraPickedFrom = PickedFrom;
      // Same flow as the single-volume overload, with the collection's Intersects producing the
      // result.
      pickingValues = collection.Intersects(pickingValues);

      if (pickingValues == null)
      {
        cursor.AbovePickableObject = false;
        return null;
      }
      cursor.AbovePickableObject = true;

      return pickingValues;
    }

    // Als anonsten: http://de.wikipedia.org/wiki/Baryzentrische_Koordinaten_%28Mathematik%29
    public static bool PlaneIntersection(ref Ray ray, ref Vector3 vertex1, ref Vector3 vertex2, ref Vector3 vertex3, bool FrontFaceOnly, ref float distanceOut, ref Vector3 intersectionPositionOut, ref Vector3 barycentricUVWOut)
    {
      // Solves origin + t*dir = vertex1 + u*a + v*b for t, u and v. The determinant a·(dir×b) is
      // shared by all three, and its reciprocal is computed once.
      Vector3 a; Vector3.Subtract(ref vertex2, ref vertex1, out a);
      Vector3 b; Vector3.Subtract(ref vertex3, ref vertex1, out b);
      Vector3 h; Vector3.Cross(ref ray.Direction, ref b, out h);
      float areaTimesSinus; Vector3.Dot(ref a, ref h, out areaTimesSinus);
      // A determinant near zero means the ray runs parallel to the triangle's plane. float.Epsilon
      // is the smallest positive float, so only zero or denormal values count.
      if (areaTimesSinus > -float.Epsilon && areaTimesSinus < float.Epsilon)
      {
        return false;
      }
      float OneOverAreaTimesSinus = 1.0f / areaTimesSinus;
      Vector3 d; Vector3.Subtract(ref ray.Position, ref vertex1, out d);
      float oneToTwo; Vector3.Dot(ref d, ref h, out oneToTwo);
      // u is the weight of vertex2, and a hit needs 0 <= u <= 1.
      oneToTwo *= OneOverAreaTimesSinus;

      // intersection outside of triangle
      if (oneToTwo < 0.0 || oneToTwo > 1.0)
      {
        return false;
      }
      Vector3 e; Vector3.Cross(ref d, ref a, out e);
      float oneToThree; Vector3.Dot(ref ray.Direction, ref e, out oneToThree);
      // v is the weight of vertex3; u + v > 1 puts the point beyond the edge from vertex2 to
      // vertex3.
      oneToThree *= OneOverAreaTimesSinus;

      // intersection outside of Triangle
      if (oneToThree < 0.0 || oneToTwo + oneToThree > 1.0)
      {
        return false;
      }

      float len;
      Vector3.Dot(ref b, ref e, out len);
      // len is the ray parameter t, measured in multiples of ray.Direction's length; it equals
      // world distance only for a unit direction.
      len *= OneOverAreaTimesSinus;

      // A triangle behind the ray's start is never hit. A front face winds clockwise as seen
      // along the ray, which makes areaTimesSinus negative; FrontFaceOnly skips the others.
      if (len < 0 || (FrontFaceOnly == true && areaTimesSinus > 0))
      {
        return false;
      }

      len = System.Math.Abs(len);

      // vertex1 gets 1 - u - v. For example, a ray through vertex2 gives u = 1 and v = 0, so the
      // weights are (0, 1, 0) and the position is vertex2.
      barycentricUVWOut.X = 1.0f - oneToTwo - oneToThree;
      barycentricUVWOut.Y = oneToTwo;
      barycentricUVWOut.Z = oneToThree;

      // Built from the weights rather than origin + t*dir; both give the same point up to
      // rounding.
      intersectionPositionOut = vertex1 * barycentricUVWOut.X + vertex2 * barycentricUVWOut.Y + vertex3 * barycentricUVWOut.Z;

      distanceOut = len;

      return true;
    }

    public static bool PlaneIntersection(Ray ray, Vector3 planePoint, Vector3 planeNormal, out float distance, out Vector3 intersectionPosition, out Vector3 barycentricUVW)
    {
      // Solves origin + t*dir = planePoint + u*a + v*b with two vectors a and b that lie in the
      // plane. They are not normalized, so u and v are coordinates along them.
      float epsilon = 0.00001f;
      distance = 0.0f;
      intersectionPosition = new Vector3();
      float oneToTwo = 0.0f;
      float oneToThree = 0.0f;
      barycentricUVW = new Vector3();

      // first calculate any vector which lays within the plane

      Vector3 a;
      // A normal along the Y axis, up or down, has no cross product with Up.
      if (planeNormal.X == 0.0f && planeNormal.Z == 0.0f)
      {
        a = Vector3.Forward;
      }
      else
      {
        a = Vector3.Cross(planeNormal, Vector3.Up);
      }

      // b = a × normal is perpendicular to both and gives the second in-plane direction. For
      // example, with normal Up, a = Forward (0,0,-1) and b = (1,0,0).
      Vector3 b = Vector3.Cross(a, planeNormal);
      Vector3 h = Vector3.Cross(-ray.Direction, b);
      float areaTimesSinus = Vector3.Dot(a, h);

      // The determinant equals -|a|² times dir·planeNormal. This test therefore rejects rays
      // nearly parallel to the plane and any ray that does not point against the normal, so only
      // hits from the normal's side pass.
      if (areaTimesSinus < epsilon)
      {
        return false;
      }

      Vector3 d = ray.Position - planePoint;
      oneToTwo = Vector3.Dot(d, h);
      Vector3 e = Vector3.Cross(d, a);
      oneToThree = Vector3.Dot(-ray.Direction, e);

      distance = Vector3.Dot(b, e);

      float oneOverAreaTimesSinus = 1.0f / areaTimesSinus;
      distance = distance * oneOverAreaTimesSinus;

      oneToTwo *= oneOverAreaTimesSinus;
      oneToThree *= oneOverAreaTimesSinus;

      // The point is rebuilt from planePoint along a and b.
      intersectionPosition = planePoint + a * oneToTwo + b * oneToThree;

      // Weights of planePoint, planePoint + a and planePoint + b, in the same order as the
      // triangle overload's weights.
      float AtoIntersection = 1.0f - oneToTwo - oneToThree;
      barycentricUVW = new Vector3(AtoIntersection, oneToTwo, oneToThree);

      return true;
    }
  }
}
