/*
 * Vertex for round-line drawing: a 3D position, two 2D vectors and a float index, packed into 32
 * bytes and described to the graphics device by VertexElements.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace geo.UI {
	internal struct RoundLineVertex {
		public Vector3 pos;
		public Vector2 rhoTheta;
		public Vector2 scaleTrans;
		public float index;

		public RoundLineVertex(Vector3 pos, Vector2 norm, Vector2 tex, float index) {
			this.pos = pos;
			this.rhoTheta = norm;
			this.scaleTrans = tex;
			this.index = index;
		}

		/// <summary>
		/// 12 + 8 + 8 + 4 bytes; this must equal the last offset in VertexElements plus the size of
		/// a Single.
		/// </summary>
		public static int SizeInBytes = 32;
		
        /// <summary>
        /// rhoTheta is passed as Normal, scaleTrans as texture coordinate 0 and index as texture
        /// coordinate 1, at offsets 12, 20 and 28, in the same order as the fields.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[] {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 20, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(0, 28, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1),
        };
  }
}
