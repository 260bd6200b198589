/*
 * Builds a four-vertex quad centred on the origin and draws it as two indexed triangles with one
 * texture coordinate per corner. Reset stores the device, releases any earlier vertex declaration
 * and builds a new one. It then rebuilds the vertices from the radius, scaling the vertical extent
 * by the viewport aspect ratio. Render uses the device, declaration and vertices that Reset sets,
 * so Reset must run first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace geo{
    public class PixelShaderCircle {
        GraphicsDevice device;
        VertexDeclaration decl;
        QuadVertex[] vertices;
        /// <summary>
        /// Two triangles, 0-1-2 and 2-1-3, that share the edge between vertices 1 and 2 and
        /// together cover the quad.
        /// </summary>
        short[] indices = new short[6] { 0, 1, 2, 2, 1, 3 };

        public PixelShaderCircle() { }

        public void Reset(GraphicsDevice device, float rayon) {
            this.device = device;
            // Releases the declaration from any earlier Reset before a new one replaces it.
            Dispose();
            decl = new VertexDeclaration(device, QuadVertex.Elements);
            // Half-pixel offset added to every texture coordinate; for example, an 800-pixel-wide
            // viewport gives 0.5/800 = 0.000625.
            Vector2 hp = new Vector2(0.5f/device.Viewport.Width, 0.5f/device.Viewport.Height);
            var aspectRatio = device.Viewport.AspectRatio;
            // The y extent is the radius times the aspect ratio (width/height); with a radius of
            // 0.5 on 800x600, x spans ±0.5 and y spans ±0.667.
            this.vertices = new QuadVertex[] {
              new QuadVertex( new Vector3(-rayon, rayon*aspectRatio, 0), new Vector2(0, 0) + hp),
              new QuadVertex( new Vector3(rayon, rayon*aspectRatio, 0), new Vector2(1, 0) + hp),
              new QuadVertex( new Vector3(-rayon, -rayon*aspectRatio, 0), new Vector2(0, 1) + hp),
              new QuadVertex( new Vector3(rayon, -rayon*aspectRatio, 0), new Vector2(1, 1) + hp)
            };
        }

        public void Dispose() {
            if(decl!=null) {
                decl.Dispose();
                decl = null;
            }
        }
   
        public void Render() {
            device.VertexDeclaration = decl;
            device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, 4, indices, 0, 2);
        }
    }
    struct QuadVertex {
        public Vector3 Position;
        public Vector2 Tex0;

        public QuadVertex(Vector3 p, Vector2 t) {
            Position = p;
            Tex0 = t;
        }

        /// <summary>
        /// Position is at byte offset 0 and Tex0 at offset 12 (three floats). This must match the
        /// field order of the struct.
        /// </summary>
        public static VertexElement[] Elements = new VertexElement[] {
            new VertexElement( 0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position,0),
            new VertexElement( 0, sizeof( float) * 3, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };
    }
}
