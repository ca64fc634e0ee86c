/*
 * Reads a vertex buffer and an index buffer back from the graphics device once, at construction,
 * into plain arrays. It also builds lookup tables from the vertex declaration, so a reader can go
 * straight to one attribute of any vertex. Each vertex starts at its index times FloatsPerVertex
 * in the float array. Within a vertex, an attribute starts at the offset found under its usage and
 * usage index, and it is as many floats wide as the size table says.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework
{
    /// <summary>
    /// CPU copies of a vertex and index buffer pair for TriangleIterator: the vertices as floats,
    /// the indices in their own width, and per usage and usage index the offset and size in floats
    /// of each vertex element.
    /// </summary>
    public class IterationBuffer
    {
        private VertexBuffer _vertexBuffer;
        private IndexBuffer _indexBuffer;
        private VertexDeclaration _vertexDeclaration;
        private float[] _vertexData;
        private short[] _indices16;
        private int[] _indices32;
        private int _floatsPerVertex;
        private int _stream;
        /// <summary>
        /// Maps each usage, then each usage index, to where that element starts, in floats from the
        /// start of a vertex; _useageSize holds the element's width in floats under the same keys.
        /// </summary>
        private Dictionary<VertexElementUsage, Dictionary<short, int>> _useageOffset = new Dictionary<VertexElementUsage, Dictionary<short, int>>();
        private Dictionary<VertexElementUsage, Dictionary<short, int>> _useageSize = new Dictionary<VertexElementUsage, Dictionary<short, int>>();

        public IterationBuffer(VertexBuffer vertexBuffer, IndexBuffer indexBuffer, VertexDeclaration vertexDeclaration)
        {
            _vertexBuffer = vertexBuffer;
            _indexBuffer = indexBuffer;
            _vertexDeclaration = vertexDeclaration;
            _stream = 0;
            // Stride in floats; element offsets are multiples of 4 bytes.
            _floatsPerVertex = vertexDeclaration.VertexStride / 4;
            // Sized from the buffer's own declaration stride: 100 vertices of 32 bytes give 800
            // floats, all filled by the single GetData read.
            _vertexData = new float[vertexBuffer.VertexCount * vertexBuffer.VertexDeclaration.VertexStride / 4];
            vertexBuffer.GetData(_vertexData);
            // Only one of the two index arrays is filled and the other stays null, so a reader has
            // to pick the array by IndexElementSize.
            if (indexBuffer.IndexElementSize == IndexElementSize.SixteenBits)
            {
                _indices16 = new short[indexBuffer.IndexCount];
                indexBuffer.GetData(_indices16);
            }
            else
            {
                _indices32 = new int[indexBuffer.IndexCount];
                indexBuffer.GetData(_indices32);
            }

            // An element reaches up to the next offset, the last one up to the stride.
            VertexElement[] elements = vertexDeclaration.GetVertexElements();
            for (int i = 0; i < elements.Length; i++)
            {
                int offset = elements[i].Offset / 4;
                // Expects the elements in ascending offset order. With byte offsets 0, 12 and 24
                // and a 32-byte stride, the starts are 0, 3 and 6 floats and the widths are 3, 3
                // and 2.
                int end = i + 1 < elements.Length ? elements[i + 1].Offset / 4 : _floatsPerVertex;
                if (!_useageOffset.ContainsKey(elements[i].VertexElementUsage))
                {
                    _useageOffset.Add(elements[i].VertexElementUsage, new Dictionary<short, int>());
                    _useageSize.Add(elements[i].VertexElementUsage, new Dictionary<short, int>());
                }
                // A second element with the same usage and usage index overwrites the first one's
                // entries.
                _useageOffset[elements[i].VertexElementUsage][(short)elements[i].UsageIndex] = offset;
                _useageSize[elements[i].VertexElementUsage][(short)elements[i].UsageIndex] = end - offset;
            }
        }

        public VertexBuffer VertexBuffer { get { return _vertexBuffer; } }
        public IndexBuffer IndexBuffer { get { return _indexBuffer; } }
        public VertexDeclaration VertexDeclaration { get { return _vertexDeclaration; } }
        public float[] VertexBufferForIteration { get { return _vertexData; } }
        public short[] IndexBufferForIteration16 { get { return _indices16; } }
        public int[] IndexBufferForIteration32 { get { return _indices32; } }
        public Dictionary<VertexElementUsage, Dictionary<short, int>> UseageOffset { get { return _useageOffset; } }
        public Dictionary<VertexElementUsage, Dictionary<short, int>> UseageSize { get { return _useageSize; } }
        public int FloatsPerVertex { get { return _floatsPerVertex; } }
        public int Stream { get { return _stream; } }
    }
}
