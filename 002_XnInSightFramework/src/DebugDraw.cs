/*
 * Draws wireframe debug geometry (axis-aligned boxes, spheres, single lines, triangle outlines and
 * rays) by building a small vertex array plus an index array of line-endpoint pairs in world
 * space. Each method returns at once unless its static switch is on, so the switches act as global
 * gates and all start off. The box overloads reduce boxes and spheres to a max/min corner pair
 * before calling the core DrawBox. Drawing then goes through the shared VectorLines instance in
 * one fixed order: identity world matrix, color, begin pass, draw, end pass.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework
{
    /// <summary>
    /// Class to draw simple debug geometry like bounding boxes, triangles and lines
    /// </summary>
    public class DebugDraw
    {
        public static Vector4 BBColorScalePerLevel = new Vector4(0.9f, 0.9f, 0.9f, 1);

        /// <summary>
        /// Each switch is read at the top of its matching method; DrawBoxes also gates DrawSphere.
        /// </summary>
        public static bool DrawBoxes = false;
        public static bool DrawTriangles = false;
        public static bool DrawLines = false;
        public static bool DrawRays = false;
        public static bool DrawModels = false;

        public static void DrawBox(AbstractCamera cam, BoundingBox box, Vector4 color)
        {
            DrawBox(cam, box.Max, box.Min, color);
        }

        public static void DrawBox(AbstractCamera cam, XnIBoundingBox box, Vector4 color)
        {
            DrawBox(cam, box.Max, box.Min, color);
        }

        public static void DrawBox(AbstractCamera cam, XnIBoundingSphere sphere, Vector4 color)
        {
            // The sphere is replaced by its enclosing cube: center (1,2,3) with radius 2 gives max
            // (3,4,5) and min (-1,0,1).
            Vector3 v = new Vector3(sphere.Radius, sphere.Radius, sphere.Radius);
            DrawBox(cam, sphere.Center + v, sphere.Center - v, color);
        }

        /// <summary>
        /// The corners are taken in the order max, then min. Vertices 0 to 3 form the face at min.Y
        /// and vertices 4 to 7 the face at max.Y. Both faces are walked in the same X/Z order, so
        /// vertex i and vertex i+4 sit directly above each other.
        /// </summary>
        public static void DrawBox(AbstractCamera cam, Vector3 max, Vector3 min, Vector4 color)
        {
            // Checked before any allocation, so a switched-off box costs only the call.
            if (!DrawBoxes) return;
            
            // create vertices
            VertexPositionColor[] Vertices = new VertexPositionColor[8];

            // draw 12 lines => 24 indices
            int[] Indices = new int[24];

            Vertices[0].Position.X = min.X;
            Vertices[0].Position.Y = min.Y;
            Vertices[0].Position.Z = min.Z;

            Vertices[1].Position.X = max.X;
            Vertices[1].Position.Y = min.Y;
            Vertices[1].Position.Z = min.Z;

            Vertices[2].Position.X = max.X;
            Vertices[2].Position.Y = min.Y;
            Vertices[2].Position.Z = max.Z;

            Vertices[3].Position.X = min.X;
            Vertices[3].Position.Y = min.Y;
            Vertices[3].Position.Z = max.Z;




            Vertices[4].Position.X = min.X;
            Vertices[4].Position.Y = max.Y;
            Vertices[4].Position.Z = min.Z;

            Vertices[5].Position.X = max.X;
            Vertices[5].Position.Y = max.Y;
            Vertices[5].Position.Z = min.Z;

            Vertices[6].Position.X = max.X;
            Vertices[6].Position.Y = max.Y;
            Vertices[6].Position.Z = max.Z;

            Vertices[7].Position.X = min.X;
            Vertices[7].Position.Y = max.Y;
            Vertices[7].Position.Z = max.Z;


            // Indices 0 to 7 close the loop of the lower face.
            Indices[0] = 0;
            Indices[1] = 1;

            Indices[2] = 1;
            Indices[3] = 2;

            Indices[4] = 2;
            Indices[5] = 3;

            Indices[6] = 3;
            Indices[7] = 0;


            // Indices 8 to 15 close the upper loop in the same order.
            Indices[8] = 4;
            Indices[9] = 5;

            Indices[10] = 5;
            Indices[11] = 6;

            Indices[12] = 6;
            Indices[13] = 7;

            Indices[14] = 7;
            Indices[15] = 4;


            // Indices 16 to 23 join each lower corner to the one above it, giving the 12 edges
            // passed as the line count below.
            Indices[16] = 0;
            Indices[17] = 4;

            Indices[18] = 1;
            Indices[19] = 5;

            Indices[20] = 2;
            Indices[21] = 6;

            Indices[22] = 3;
            Indices[23] = 7;
           
            // Vertex colors stay at their default, so the color reaches the lines only through
            // DrawColor. World is identity because the corners are already world positions.
            VectorLines vectorLine = VectorLines.getInstance();

            vectorLine.World = Matrix.Identity;
            vectorLine.DrawColor = color;
            vectorLine.BeginColorPass();
            vectorLine.DrawAABoundingBox(Vertices, Indices, 12);
            vectorLine.EndColorPass();
        }

        /// <summary>
        /// Draws the sphere as three circles of 24 lines each, around the X, Y and Z axes. Spheres
        /// are bounding volumes, so the box switch covers them.
        /// </summary>
        public static void DrawSphere(AbstractCamera cam, BoundingSphere sphere, Vector4 color)
        {
            if (!DrawBoxes) return;

            const int segments = 24;
            // There are three rings of 24 points, and ring k occupies vertices k*24 to k*24+23.
            // Each ring needs 24 lines of two indices each, hence 6 * segments indices.
            VertexPositionColor[] Vertices = new VertexPositionColor[3 * segments];
            int[] Indices = new int[6 * segments];
            for (int i = 0; i < segments; i++)
            {
                // The step is 2π/24, which is 15 degrees per point.
                float angle = MathHelper.TwoPi * i / segments;
                float c = (float)System.Math.Cos(angle) * sphere.Radius;
                float s = (float)System.Math.Sin(angle) * sphere.Radius;
                // Ring 0 lies in the YZ plane, ring 1 in XZ and ring 2 in XY, all centred on the
                // sphere.
                Vertices[i].Position = sphere.Center + new Vector3(0, c, s);
                Vertices[segments + i].Position = sphere.Center + new Vector3(c, 0, s);
                Vertices[2 * segments + i].Position = sphere.Center + new Vector3(c, s, 0);
                for (int circle = 0; circle < 3; circle++)
                {
                    Indices[2 * (circle * segments + i)] = circle * segments + i;
                    // The modulo closes each ring: for ring 1 and i = 23, indices 94 and 95
                    // receive vertices 47 and 24.
                    Indices[2 * (circle * segments + i) + 1] = circle * segments + (i + 1) % segments;
                }
            }

            VectorLines vectorLine = VectorLines.getInstance();
            vectorLine.World = Matrix.Identity;
            vectorLine.DrawColor = color;
            vectorLine.BeginColorPass();
            vectorLine.DrawAABoundingBox(Vertices, Indices, 3 * segments);
            vectorLine.EndColorPass();
        }

        public static void DrawLine(AbstractCamera cam, Vector3 a, Vector3 b, Vector4 color)
        {
            // Draws a single segment from a to b, passed as a line count of 1.
            if (!DrawLines) return;

            VertexPositionColor[] Vertices = new VertexPositionColor[2];
            int[] Indices = new int[2];

            Vertices[0].Position = a;
            Vertices[1].Position = b;

            Indices[0] = 0;
            Indices[1] = 1;

            VectorLines vectorLine = VectorLines.getInstance();
            vectorLine.World = Matrix.Identity;
            vectorLine.DrawColor = color;
            vectorLine.BeginColorPass();
            vectorLine.DrawAABoundingBox(Vertices, Indices, 1);
            vectorLine.EndColorPass();
        }

        public static void DrawTriangle(AbstractCamera cam, Vector3 a, Vector3 b, Vector3 c, Vector4 color)
        {
            // Draws an outline of the three edges 0-1, 1-2 and 2-0, not a filled face, so the line
            // count is 3.
            if (!DrawTriangles) return;

            VertexPositionColor[] Vertices = new VertexPositionColor[3];
            int[] Indices = new int[6];

            Vertices[0].Position = a;
            Vertices[1].Position = b;
            Vertices[2].Position = c;

            Indices[0] = 0;
            Indices[1] = 1;

            Indices[2] = 1;
            Indices[3] = 2;

            Indices[4] = 2;
            Indices[5] = 0;

            VectorLines vectorLine = VectorLines.getInstance();
            vectorLine.World = Matrix.Identity;
            vectorLine.DrawColor = color;
            vectorLine.BeginColorPass();
            vectorLine.DrawAABoundingBox(Vertices, Indices, 3);
            vectorLine.EndColorPass();
        }

        public static void DrawRay(AbstractCamera cam, Ray r, float length, Vector4 color)
        {
            if (!DrawRays) return;

            VertexPositionColor[] Vertices = new VertexPositionColor[2];
            int[] Indices = new int[2];

            Vertices[0].Position = r.Position;
            // The end point scales with the direction's length. Direction (0,2,0) with length 5
            // puts it 10 units above the start, so a unit direction is needed for the segment to
            // be length long.
            Vertices[1].Position = r.Position + r.Direction * length;

            Indices[0] = 0;
            Indices[1] = 1;

            VectorLines vectorLine = VectorLines.getInstance();
            vectorLine.World = Matrix.Identity;
            vectorLine.DrawColor = color;
            vectorLine.BeginColorPass();
            vectorLine.DrawAABoundingBox(Vertices, Indices, 1);
            vectorLine.EndColorPass();
        }


    }
}
