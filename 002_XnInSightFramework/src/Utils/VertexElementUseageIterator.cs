/*
 * Copies a whole vertex buffer into a float array and finds one element by usage and usage index.
 * The iterator then walks that element from vertex to vertex. Element reads and writes floats only
 * in the copy; the buffer changes only when CommitChanges writes the whole array back.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework.Utils
{
    /// <summary>
    /// This iterator can retrieve the values of e.g. texture coordinates in a vertex buffer having 
    /// arbitrary vertex declaration. Set data function overwrites the current vertex data with the 
    /// values in the iterators given in the same order than its next function is called.
    /// </summary>
    public class VertexElementUseageIterator
    {
        protected VertexBuffer _VertexBuffer;
        protected VertexDeclaration _VertexDeclaration;
        protected VertexElementUsage _VertexElementUseage;
        /// <summary>
        /// Holds the float index of the current vertex's element within _Data, and advances by
        /// _FloatsPerVertex.
        /// </summary>
        protected Int32 currentIndex;
        protected Int32 _FloatsPerVertex;
        protected float[] _Data;
        /// <summary>
        /// Holds the element's size, counted in floats.
        /// </summary>
        protected short _UseageSize;
        protected short _UseageIndex;

        public VertexElementUseageIterator(VertexBuffer VertexBuffer, VertexDeclaration VertexDeclaration, VertexElementUsage VertexElementUseage, Int16 UseageIndex)
        {
            _VertexBuffer = VertexBuffer;
            _VertexDeclaration = VertexDeclaration;
            _VertexElementUseage = VertexElementUseage;
            _UseageIndex = UseageIndex;
            // Offsets and sizes count floats, so a 4-byte element such as a packed Color reads as
            // one float holding its raw bits.
            _FloatsPerVertex = (_VertexDeclaration.VertexStride/4);
            _Data = new float[_VertexBuffer.VertexCount * _VertexBuffer.VertexDeclaration.VertexStride / 4];
            _VertexBuffer.GetData<float>(_Data);

            Int32 Offset = -1;

            // Collects each element's float offset, then appends the stride. An element's size is
            // the gap to the next entry, so elements must be listed in ascending offset order. For
            // example, elements at bytes 0, 12 and 24 with a 32-byte stride give 0, 3, 6, 8, so
            // the last element is 8 - 6 = 2 floats.
            List<int> offsets = new List<int>();
            for (int i = 0; i < VertexDeclaration.GetVertexElements().Length; ++i)
            {
                VertexElement element = VertexDeclaration.GetVertexElements()[i];
                VertexElementUsage u = element.VertexElementUsage;
                int elementOffset = element.Offset / 4;
                if (u == VertexElementUseage && element.UsageIndex == UseageIndex)
                {
                    Offset = elementOffset;
                }
                
                offsets.Add(elementOffset);

            }
            offsets.Add(this._FloatsPerVertex);
            for (Int32 i = 0; i < VertexDeclaration.GetVertexElements().Length; ++i)
            {
                VertexElement element = VertexDeclaration.GetVertexElements()[i];
                VertexElementUsage u = element.VertexElementUsage;

                if (u == VertexElementUseage && element.UsageIndex == UseageIndex)
                {
                    
                    //check size:
                    Int32 size = (offsets[i+1] - offsets[i]);
                    _UseageSize = (Int16)size;

                }
            }
            


            currentIndex = Offset;

            // Without a match, the index starts at the array end, so HasNext is false from the
            // start.
            if (Offset == -1) //no iterations
            {
                currentIndex = _Data.Length;
            }

        }

        /// <summary>
        /// Returns true while one more vertex fits after the current one. For example, 3 vertices
        /// of 8 floats make 24 floats: starting at 6, the index goes to 14 and then 22, and at 22
        /// HasNext is false because 30 is not below 24.
        /// </summary>
        public Boolean HasNext()
        {
            return (_FloatsPerVertex + currentIndex) < _Data.Length;
        }

        public void Next()
        {
            if ((_FloatsPerVertex + currentIndex) < _Data.Length)
            {
                currentIndex += _FloatsPerVertex;
            }
        }

        public void CommitChanges()
        {
            _VertexBuffer.SetData<float>(_Data);
        }

        /// <summary>
        /// Advances and returns the same instance.
        /// </summary>
        public static VertexElementUseageIterator operator ++(VertexElementUseageIterator iterator)
        {
            iterator.Next();
            return iterator;
        }

        public float[] Element
        {
            get
            {
                float[] Result = new float[_UseageSize];

                for (int i = 0; i < Result.Length; ++i)
                {
                    Result[i] = _Data[currentIndex + i];
                }

                return Result;
            }

            // Writes as many floats as the array holds, starting at the current index, so the
            // array should match the element's size.
            set
            {
                for (int i = 0; i < value.Length; ++i)
                {
                    _Data[currentIndex + i] = value[i];
                }
            }
        }

        public VertexBuffer VertexBuffer
        {
            get
            {
                return _VertexBuffer;
            }
        }

        public VertexDeclaration VertexDeclaration
        {
            get
            {
                return _VertexDeclaration;
            }
        }

        public VertexElementUsage VertexElementUseage
        {
            get
            {
                return _VertexElementUseage;
            }
        }

        public Int16 UseageIndex
        {
            get
            {
                return _UseageIndex;
            }
        }
    }
}
