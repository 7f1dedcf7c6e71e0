using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NewtonLevel
{
	//	Basic vertex object for static block drawing
	internal struct BlockVertex
	{
		//	Construction
		public BlockVertex(Vector2 Pos)
		{
			// Z is fixed at 0 since blocks are flat in the 2D plane.
			Position							= new Vector3(Pos, 0.0f);
		}

		//	Vertex size
		internal static int GetSize() { return sizeof(float) * 3; }

		//	Describe the vertex structure
		internal static VertexDeclaration CreateVertexDeclaration(GraphicsDevice Device)
		{
			// Element offsets and formats must match the field layout.
			return new VertexDeclaration(c_VertexElements);
		}

		//	Variables
		private static VertexElement[]			c_VertexElements =
		{
			new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
		};

		/// <summary>
		/// 12 bytes, the value GetSize returns for the vertex stride.
		/// </summary>
		public Vector3				Position;		
	}

	//	Vertex layout for block outline vertices
	internal struct BlockOutlineVertex
	{
		//	Construction
		public BlockOutlineVertex(Vector3 Pos, Vector3 Col)
		{
			// Colour is three floats with no alpha, matching the Vector3 colour element.
			Position			= Pos;
			Colour				= Col;
		}

		//	Vertex size
		internal static int GetSize() { return sizeof(float) * 6; }

		//	Describe the vertex structure
		internal static VertexDeclaration CreateVertexDeclaration(GraphicsDevice Device)
		{
			// The second element's offset of 12 bytes must match Colour's position after Position.
			return new VertexDeclaration(c_VertexElements);
		}

		//	Variables
		private static VertexElement[]			c_VertexElements =
		{
			new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
			new VertexElement(sizeof(float) * 3, VertexElementFormat.Vector3, VertexElementUsage.Color, 0),
		};

		/// <summary>
		/// Field order sets memory layout: Position at bytes 0 to 11, Colour at 12 to 23, 24 bytes
		/// in all as GetSize says.
		/// </summary>
		public Vector3				Position;
		public Vector3				Colour;
	}




}
