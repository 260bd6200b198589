/*
 * Defines the vertex layout used for round-line drawing. Each vertex packs a position, two
 * two-component values and a float index into 32 bytes, and a matching VertexElement table
 * describes that layout to the graphics device.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace geo.UI
{
    internal struct RoundLineVertex
    {
        public Vector3 pos;
        public Vector2 rhoTheta;
        public Vector2 scaleTrans;
        public float index;

        public RoundLineVertex(Vector3 pos, Vector2 norm, Vector2 tex, float index)
        {
            this.pos = pos;
            // The norm and tex arguments are stored in rhoTheta and scaleTrans. In the element
            // table these are declared as the Normal and TextureCoordinate 0 usages.
            this.rhoTheta = norm;
            this.scaleTrans = tex;
            this.index = index;
        }

        /// <summary>
        /// The sizes are 12 for the Vector3, 8 for each Vector2 and 4 for the float. The offsets 0,
        /// 12, 20 and 28 must follow the field order.
        /// </summary>
        public static int SizeInBytes = 12 + 8 + 8 + 4;
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default,VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default,VertexElementUsage.Normal, 0),
            new VertexElement(0, 20, VertexElementFormat.Vector2, VertexElementMethod.Default,VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(0, 28, VertexElementFormat.Single, VertexElementMethod.Default,VertexElementUsage.TextureCoordinate, 1)
        };
    }

    
}
