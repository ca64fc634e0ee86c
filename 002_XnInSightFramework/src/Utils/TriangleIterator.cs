using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace XnInSightFramework.Utils
{
  /// <summary>
  /// Im Zusammenhang mit IterationBuffer kann man so für ein VertexBuffer/IndexBufferPaar nacheinander über
  /// alle Dreiecke hinweg iterieren
  /// Somit wird es möglich, einzelne Komponenten, wie z.B. diverse Buffer, unabhängig voneinander anzusprechen
  /// und eigenständig innerhalb Schleifen etc. zu manipulieren
  /// </summary>
  public class TriangleIterator
  {
    #region Nested types
    /// <summary>
    /// Values 0 to 2 are added to the current index to pick one corner of the current triangle,
    /// because a triangle list stores its three corner indices next to each other.
    /// </summary>
    public enum VertexIndex
    {
      One = 0,
      Two = 1,
      Three = 2
    }
    #endregion Nested types

    #region fields
    /// <summary>
    /// Referenz auf den zugehörigen Vertexbuffer
    /// </summary>
    protected VertexBuffer _VertexBuffer;

    /// <summary>
    /// Referenz auf den zugehörigen IndexBuffer
    /// </summary>
    protected IndexBuffer _IndexBuffer;

    /// <summary>
    /// Referenz auf die zugehörige VertexDeclaration
    /// </summary>
    protected VertexDeclaration _VertexDeclaration;

    /// <summary>
    /// Aktueller Index der über die Dreiecke hinweg iteriert wird
    /// Dieser Index ist die Basis um auf der IterationBuffer / VertexBuffer / IndexBuffer zuzugreifen
    /// </summary>
    protected int _CurrentIndex;

    /// <summary>
    /// Referenz auf den VertexBuffer innerhalb des Iterationsbuffers
    /// </summary>
    protected float[] _Data;

    /// <summary>
    /// Referenz auf den IndexBuffer innerhalb des Iterationsbuffers (16Bit)
    /// </summary>
    protected short[] _Indices16;

    /// <summary>
    /// Referenz auf den IndexBuffer innerhalb des Iterationsbuffers (32Bit)
    /// </summary>
    protected int[] _Indices32;

    /// <summary>
    /// Anzahl der floats pro Vertex im Vertexbuffer
    /// </summary>
    protected int _FloatsPerVertex;

    /// <summary>
    /// Verfügbare Komponenten im Vertexbuffer und der Vertex Declaration
    /// </summary>
    protected Dictionary<VertexElementUsage, Dictionary<short, int>> _UseageOffset = new Dictionary<VertexElementUsage,Dictionary<short,int>>();
    /// <summary>
    /// Per usage and usage index, the number of floats the element spans. Only the float[] overload
    /// reads it, as its loop count.
    /// </summary>
    protected Dictionary<VertexElementUsage, Dictionary<short, int>> _UseageSize = new Dictionary<VertexElementUsage,Dictionary<short,int>>();

    /// <summary>
    /// Referenz auf den Vertezbuffer Stream
    /// </summary>
    protected int _Stream;
    #endregion fields

    #region Konstruktoren
    /// <summary>
    /// Initializes TriangleIterator with an IterationBuffer
    /// </summary>
    /// <param name="Buffer"></param>
    public TriangleIterator(IterationBuffer Buffer)
    {
      // The iterator keeps the arrays, dictionaries and stride the buffer hands out and builds
      // none of its own. _CurrentIndex keeps its default 0, so iteration starts at the first
      // triangle.
      _VertexBuffer = Buffer.VertexBuffer;
      _IndexBuffer = Buffer.IndexBuffer;
      _VertexDeclaration = Buffer.VertexDeclaration;
      _Data = Buffer.VertexBufferForIteration;
      _Indices16 = Buffer.IndexBufferForIteration16;
      _Indices32 = Buffer.IndexBufferForIteration32;
      _UseageOffset = Buffer.UseageOffset;
      _UseageSize = Buffer.UseageSize;
      _FloatsPerVertex = Buffer.FloatsPerVertex;
      _Stream = Buffer.Stream;
    }

    /// <summary>
    /// Initializes TriangleIterator with an IterationBuffer and Startindex 
    /// </summary>
    /// <param name="Buffer"></param>
    /// <param name="PrimitiveIndex"></param>
    public TriangleIterator(IterationBuffer Buffer, int PrimitiveIndex)
    {
      _VertexBuffer = Buffer.VertexBuffer;
      _IndexBuffer = Buffer.IndexBuffer;
      _VertexDeclaration = Buffer.VertexDeclaration;
      _Data = Buffer.VertexBufferForIteration;
      _Indices16 = Buffer.IndexBufferForIteration16;
      _Indices32 = Buffer.IndexBufferForIteration32;
      _UseageOffset = Buffer.UseageOffset ;
      _UseageSize = Buffer.UseageSize;
      _FloatsPerVertex = Buffer.FloatsPerVertex;
      _Stream = Buffer.Stream;
      // PrimitiveIndex is a position in the index array, not a triangle number. Triangle n starts
      // at 3n, so pass a multiple of 3, e.g. 6 for the third triangle.
      _CurrentIndex = PrimitiveIndex;
    }
    #endregion Konstruktoren

    #region member functions

  /// <summary>
  /// Gibt ein Vertex aus dem Vertex-Puffer zurück
  /// </summary>
  /// <param name="Useage">Zugehörige Usage</param>
  /// <param name="VertexIndex">View Vertex VertexIndex.One, Two, Three</param>
  /// <param name="ElementData"></param>
  public void GetElement(VertexElementUsage Useage, TriangleIterator.VertexIndex VertexIndex, ref float[] ElementData)
  {
    // Uses usage index 0, the first element of that usage, e.g. the first texture coordinate set.
    GetElement(Useage,0, VertexIndex, ref ElementData);
  }

  /// <summary>
  /// Gibt ein Vertex aus dem Vertex-Puffer zurück
  /// </summary>
  /// <param name="Useage">Zugehörige Usage</param>
  /// <param name="UseageIndex">Usage Index (bspw. bei mehreren Textur-Koordinaten)</param>
  /// <param name="VertexIndex">View Vertex VertexIndex.One, Two, Three</param>
  /// <param name="ElementData"></param>
  public void GetElement(VertexElementUsage Useage, Int16 UseageIndex, TriangleIterator.VertexIndex VertexIndex, ref float[] ElementData)
  {
    // The dictionary indexer throws KeyNotFoundException if the declaration has no element for
    // this usage or usage index.
    Dictionary<Int16, int> offsetdictionary = _UseageOffset[Useage];
    int offset = offsetdictionary[UseageIndex];
    Dictionary<Int16, int> sizedictionary = _UseageSize[Useage];
    int usagesize = sizedictionary[UseageIndex];
    // ElementData is not allocated here and must hold at least usagesize floats. Example: index
    // value 5, _FloatsPerVertex 8 and offset 3 read _Data[43] onward.
    for (int i = 0; i < usagesize; i++)
    {
      // The index width is tested for every component, so the 16-bit and 32-bit arrays both follow
      // the same addressing rule.
      if (_IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits)
      {
        ElementData[i] = _Data[(_Indices16[_CurrentIndex + (int)VertexIndex] * _FloatsPerVertex) + offset + i];
      }
      else
      {
        ElementData[i] = _Data[(_Indices32[_CurrentIndex + (int)VertexIndex] * _FloatsPerVertex) + offset + i];
      }
    }
  }

  /// <summary>
  /// Gibt ein Vertex aus dem Vertex-Puffer zurück
  /// </summary>
  /// <param name="Useage">Zugehörige Usage</param>
  /// <param name="VertexIndex">View Vertex VertexIndex.One, Two, Three</param>
  /// <param name="ElementData"></param>
  public void GetElement(VertexElementUsage Useage, TriangleIterator.VertexIndex VertexIndex, ref Vector4 ElementData)
  {
    GetElement(Useage, 0, VertexIndex, ref ElementData);
  }
    
  /// <summary>
  /// Gibt ein Vertex aus dem Vertex-Puffer zurück
  /// </summary>
  /// <param name="Useage">Zugehörige Usage</param>
  /// <param name="BufferIndex">Usage Index (bspw. bei mehreren Textur-Koordinaten)</param>
  /// <param name="VertexIndex">View Vertex VertexIndex.One, Two, Three</param>
  /// <param name="ElementData"></param>
  public void GetElement(VertexElementUsage Useage, Int16 BufferIndex, TriangleIterator.VertexIndex VertexIndex, ref Vector4 ElementData)
  {
    Dictionary<Int16, int> offsetdictionary = _UseageOffset[Useage];
    int offset = offsetdictionary[BufferIndex];

    // Always reads four consecutive floats from the element offset, whatever size the declaration
    // gives the element.
    if (_IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits)
    {
      ElementData.X = _Data[(_Indices16[_CurrentIndex + (int)VertexIndex] * _FloatsPerVertex) + offset];
      ElementData.Y = _Data[(_Indices16[_CurrentIndex + (int)VertexIndex] * _FloatsPerVertex) + offset + 1];
      ElementData.Z = _Data[(_Indices16[_CurrentIndex + (int)VertexIndex] * _FloatsPerVertex) + offset + 2];
      ElementData.W = _Data[(_Indices16[_CurrentIndex + (int)VertexIndex] * _FloatsPerVertex) + offset + 3];
    }
    else
    {
      ElementData.X = _Data[(_Indices32[_CurrentIndex + (int)VertexIndex] * _FloatsPerVertex) + offset];
      ElementData.Y = _Data[(_Indices32[_CurrentIndex + (int)VertexIndex] * _FloatsPerVertex) + offset + 1];
      ElementData.Z = _Data[(_Indices32[_CurrentIndex + (int)VertexIndex] * _FloatsPerVertex) + offset + 2];
      ElementData.W = _Data[(_Indices32[_CurrentIndex + (int)VertexIndex] * _FloatsPerVertex) + offset + 3];
    }
  }

  /// <summary>
  /// Gibt ein Vertex aus dem Vertex-Puffer zurück
  /// </summary>
  /// <param name="Useage">Zugehörige Usage</param>
  /// <param name="VertexIndex">View Vertex VertexIndex.One, Two, Three</param>
  /// <param name="ElementData"></param>
  public void GetElement(VertexElementUsage Useage, TriangleIterator.VertexIndex VertexIndex, ref Vector3 ElementData)
  {
    GetElement(Useage, 0, VertexIndex, ref ElementData);
  }
    
  /// <summary>
  /// Gibt ein Vertex aus dem Vertex-Puffer zurück
  /// </summary>
  /// <param name="Useage">Zugehörige Usage</param>
  /// <param name="BufferIndex">Usage Index (bspw. bei mehreren Textur-Koordinaten)</param>
  /// <param name="VertexIndex">View Vertex VertexIndex.One, Two, Three</param>
  /// <param name="ElementData"></param>
  public void GetElement(VertexElementUsage Useage, Int16 BufferIndex, TriangleIterator.VertexIndex VertexIndex, ref Vector3 ElementData)
  {
    Dictionary<Int16, int> offsetdictionary = _UseageOffset[Useage];
    int offset = offsetdictionary[BufferIndex];

    // Always reads three consecutive floats from the element offset, whatever size the declaration
    // gives the element.
    if (_IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits)
    {
      ElementData.X = _Data[(_Indices16[_CurrentIndex + (int)VertexIndex] * _FloatsPerVertex) + offset];
      ElementData.Y = _Data[(_Indices16[_CurrentIndex + (int)VertexIndex] * _FloatsPerVertex) + offset + 1];
      ElementData.Z = _Data[(_Indices16[_CurrentIndex + (int)VertexIndex] * _FloatsPerVertex) + offset + 2];
    }
    else
    {
      ElementData.X = _Data[(_Indices32[_CurrentIndex + (int)VertexIndex] * _FloatsPerVertex) + offset];
      ElementData.Y = _Data[(_Indices32[_CurrentIndex + (int)VertexIndex] * _FloatsPerVertex) + offset + 1];
      ElementData.Z = _Data[(_Indices32[_CurrentIndex + (int)VertexIndex] * _FloatsPerVertex) + offset + 2];
    }
  }

  /// <summary>
  /// Gibt ein Vertex aus dem Vertex-Puffer zurück
  /// </summary>
  /// <param name="Useage">Zugehörige Usage</param>
  /// <param name="VertexIndex">View Vertex VertexIndex.One, Two, Three</param>
  /// <param name="ElementData"></param>
  public void GetElement(VertexElementUsage Useage, TriangleIterator.VertexIndex VertexIndex, ref Vector2 ElementData)
  {
    GetElement(Useage, 0, VertexIndex, ref ElementData);

  }
    
  /// <summary>
  /// Gibt ein Vertex aus dem Vertex-Puffer zurück
  /// </summary>
  /// <param name="Useage">Zugehörige Usage</param>
  /// <param name="BufferIndex">Usage Index (bspw. bei mehreren Textur-Koordinaten)</param>
  /// <param name="VertexIndex">View Vertex VertexIndex.One, Two, Three</param>
  /// <param name="ElementData"></param>
  public void GetElement(VertexElementUsage Useage, Int16 BufferIndex, TriangleIterator.VertexIndex VertexIndex, ref Vector2 ElementData)
  {
    Dictionary<Int16, int> offsetdictionary = _UseageOffset[Useage];
    int offset = offsetdictionary[BufferIndex];

    // Always reads two consecutive floats from the element offset, whatever size the declaration
    // gives the element.
    if (_IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits)
    {
      ElementData.X = _Data[(_Indices16[_CurrentIndex + (int)VertexIndex] * _FloatsPerVertex) + offset];
      ElementData.Y = _Data[(_Indices16[_CurrentIndex + (int)VertexIndex] * _FloatsPerVertex) + offset + 1];
    }
    else
    {
      ElementData.X = _Data[(_Indices32[_CurrentIndex + (int)VertexIndex] * _FloatsPerVertex) + offset];
      ElementData.Y = _Data[(_Indices32[_CurrentIndex + (int)VertexIndex] * _FloatsPerVertex) + offset + 1];
    }
  }


    /// <summary>
    /// Returns true if there are further elements that can be addressed.
    /// </summary>
    public bool HasNext() 
    {
      // True while the current position is still inside the index array. With 6 indices, positions
      // 0 and 3 are valid and 6 ends the iteration.
      if(_IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits)
      {
        return _CurrentIndex < _Indices16.Length;
      }
      else if(_IndexBuffer.IndexElementSize == IndexElementSize.ThirtyTwoBits)
      {
        return _CurrentIndex < _Indices32.Length;
      }
      return false;
    }

    /// <summary>
    /// Jumps to the next element if available, else nothing happens
    /// </summary>
    public void Next()
    {
      // Steps three indices, one whole triangle. Once past the end it does nothing, so extra calls
      // never move further.
      if(_IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits)
      {
        if(_CurrentIndex < _Indices16.Length)
        {
          _CurrentIndex += 3;
        }
      }
      else if(_IndexBuffer.IndexElementSize == IndexElementSize.ThirtyTwoBits)
      {
        if(_CurrentIndex < _Indices32.Length)
        {
          _CurrentIndex += 3;
        }
      }
    }

    /// <summary>
    /// The iterator is a reference type, so ++ changes this same instance and returns it. Prefix
    /// and postfix use therefore behave the same.
    /// </summary>
    public static TriangleIterator operator ++(TriangleIterator iterator)
    {
      iterator.Next();
      return iterator;
    }
    #endregion
    #region Properties

    /// <summary>
    /// Gibt die Referenz auf den VertexBuffer zurück.
    /// </summary>
    public VertexBuffer VertexBuffer
    {
      get { return _VertexBuffer; }
    }

    /// <summary>
    /// Gibt die Referenz auf den IndexBuffer zurück.
    /// </summary>
    public IndexBuffer IndexBuffer
    {
      get { return _IndexBuffer; }
    }

    /// <summary>
    /// Gibt die Referenz auf die VertexDeclaration zurück.
    /// </summary>
    public VertexDeclaration VertexDeclaration
    {
      get { return _VertexDeclaration; }
    }

    /// <summary>
    /// Gibt den Index des aktuellen Dreiecks zurück.
    /// </summary>
    public int PolyIndex
    {
      // Returns the index position, not the triangle number: the third triangle reports 6.
      get { return _CurrentIndex; }
    }
    public int Stream
    {
      get { return _Stream; }
    }
    #endregion Properties

  }
}
