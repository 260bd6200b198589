/*
 * Draws a quad centred on the origin as two indexed triangles whose vertices live in user memory.
 * Reset must run before Render. It stores the device, replaces the vertex declaration and rebuilds
 * the four corners for the given rayon, stretching the vertical extent by the viewport's aspect
 * ratio. QuadVertex supplies both the vertex layout and the element list the declaration is built
 * from.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace geo
{
    public class PixelShaderCircle
    {
        GraphicsDevice device;
        VertexDeclaration decl;
        QuadVertex[] vertices;
        /// <summary>
        /// The two triangles share the 1–2 diagonal: top-left, top-right, bottom-left, then
        /// bottom-left, top-right, bottom-right.
        /// </summary>
        short[] indices = new short[] { 0, 1, 2, 2, 1, 3 };

        public PixelShaderCircle()
        { }

        public void Reset(GraphicsDevice device, float rayon)
        {
            this.device = device;

            Dispose();
            decl = new VertexDeclaration(device, QuadVertex.Elements);

            // Texture coordinates are shifted by half a pixel on each axis; on a 1280x720 viewport
            // that is 0.5/1280 ≈ 0.00039 across and 0.5/720 ≈ 0.00069 down.
            float offset = 0.5f / device.Viewport.Width;
            Vector2 offsetVec = new Vector2(offset, 0.5f/ device.Viewport.Height);
            float ratio = device.Viewport.AspectRatio;

            vertices = new QuadVertex[]
            {
                new QuadVertex(new Vector3(-rayon, rayon * ratio, 0), new Vector2(0, 0) + offsetVec),
                new QuadVertex(new Vector3(rayon, rayon * ratio, 0), new Vector2(1, 0) + offsetVec),
                new QuadVertex(new Vector3(-rayon, -rayon * ratio, 0), new Vector2(0, 1) + offsetVec),
                new QuadVertex(new Vector3(rayon, -rayon * ratio, 0), new Vector2(1, 1) + offsetVec)            
            };
        }

        public void Dispose()
        {
            if (decl != null)
            {
                decl.Dispose();
                decl = null;
            }
        }

        public void Render()
        {
            device.VertexDeclaration = decl;
            device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, 4, indices, 0, 2);
        }
    }

    struct QuadVertex
    {
        public Vector3 Position;
        public Vector2 Tex0;

        public QuadVertex(Vector3 p, Vector2 t)
        {
            Position = p;
            Tex0 = t;
        }

        public static VertexElement[] Elements = new VertexElement[]
        {
            new VertexElement(0, sizeof(float) * 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, sizeof(float) * 3, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };
    }
}
