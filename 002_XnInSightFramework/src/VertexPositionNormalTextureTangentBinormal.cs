/*
 * Vertex layout with position, normal, texture coordinate, tangent and binormal, used as the
 * element type when mesh vertex data is copied out. VertexElements gives byte offsets that follow
 * the field order: 3+3+2+3+3 = 14 floats, or 56 bytes, matching SizeInBytes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework {
	public struct VertexPositionNormalTextureTangentBinormal {
		public Vector3 Position;
		public Vector3 Normal;
		public Vector2 TextureCoordinate;
		public Vector3 Tangent;
		public Vector3 Binormal;

		public VertexPositionNormalTextureTangentBinormal(Vector3 position, Vector3 normal,
			Vector2 textureCoordinate, Vector3 tangent, Vector3 binormal) {
			this.Position = position;
			this.TextureCoordinate = textureCoordinate;
			this.Normal = normal;
			this.Tangent = tangent;
			this.Binormal = binormal;
		}

        public static int SizeInBytes { get { return 56; } }
		/// <summary>
		/// The resulting offsets are 0, 12, 24, 32 and 44 bytes.
		/// </summary>
		public static readonly VertexElement[] VertexElements = new VertexElement[]
		{
			new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
			new VertexElement(sizeof(float) * 3, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
			new VertexElement(sizeof(float) * (3 + 3), VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
			new VertexElement(sizeof(float) * (3 + 3 + 2), VertexElementFormat.Vector3, VertexElementUsage.Tangent, 0),
			new VertexElement(sizeof(float) * (3 + 3 + 2 + 3), VertexElementFormat.Vector3, VertexElementUsage.Binormal, 0),
		};
	}
}
