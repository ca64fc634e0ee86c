/*
 * Defines the 32-byte vertex layout of one particle: position, velocity, a packed color and a time
 * value.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace XnInSightFramework
{
	public struct Particle
	{
		public const int SizeInBytes = 32;
        public Vector3 Position;
        public Vector3 Velocity;
        public Color Random;
        public float Time;

        /// <summary>
        /// Offsets follow the field order, 0, 12, 24 and 28 bytes, and total SizeInBytes. Shaders
        /// see Velocity as Normal, Random as Color and Time as TextureCoordinate 0.
        /// </summary>
        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
			new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position,0),
			new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal,0),
			new VertexElement(24, VertexElementFormat.Color, VertexElementUsage.Color,0),
			new VertexElement(28, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate,0),
		};
	}
}
