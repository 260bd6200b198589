using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace geo.UI
{
    /// <summary>
    /// Draws RoundLines with the RoundLine effect. One mesh holds linesPerBatch copies of a unit
    /// line; each copy reads its line from the effect's "instanceData" array at its vertex index,
    /// so a batch of lines is one draw call.
    ///
    /// Each line is a capsule: a spine from the P0 end to the P1 end, and a half circle of rim
    /// vertices around each end. A vertex holds:
    /// - pos: the unit direction of its offset from its end, along the line in X;
    /// - rhoTheta: the polar form of that offset, rho 0 on the spine and 1 on the rim, for the
    ///   pixel shader's soft edge;
    /// - scaleTrans: X is how many line radii the vertex is offset (0 or 1), Y is how many line
    ///   lengths it is moved (0 at the P0 end, 1 at the P1 end);
    /// - index: the line of the batch it belongs to.
    /// </summary>
    public class RoundLineManager
    {
        private const int linesPerBatch = 64;
        /// <summary>
        /// Triangles in each half circle. A line has 2 spine vertices and capSegments + 1 rim
        /// vertices at each end, and 2 * capSegments + 4 triangles.
        /// </summary>
        private const int capSegments = 6;
        private const int verticesPerLine = 2 + 2 * (capSegments + 1);
        private const int primitivesPerLine = 2 * capSegments + 4;

        private GraphicsDevice device;
        private Effect effect;
        private VertexDeclaration vertexDeclaration;
        private RoundLineVertex[] vertices;
        private short[] indices;
        private Vector4[] instanceData;

        public void Init(GraphicsDevice device, ContentManager content)
        {
            this.device = device;
            effect = content.Load<Effect>("effects/RoundLine");
            vertexDeclaration = new VertexDeclaration(device, RoundLineVertex.VertexElements);
            instanceData = new Vector4[linesPerBatch];
            CreateMesh();
        }

        private void CreateMesh()
        {
            vertices = new RoundLineVertex[linesPerBatch * verticesPerLine];
            indices = new short[linesPerBatch * primitivesPerLine * 3];
            int v = 0;
            int n = 0;
            for (int line = 0; line < linesPerBatch; line++)
            {
                int spine0 = v;
                int spine1 = v + 1;
                int cap0 = v + 2;
                int cap1 = cap0 + capSegments + 1;

                vertices[v++] = new RoundLineVertex(Vector3.Zero, Vector2.Zero, new Vector2(0, 0), line);
                vertices[v++] = new RoundLineVertex(Vector3.Zero, Vector2.Zero, new Vector2(0, 1), line);
                // The P0 end goes round from the top (pi/2) to the bottom (3pi/2), the P1 end from
                // the bottom (-pi/2) to the top (pi/2).
                for (int k = 0; k <= capSegments; k++)
                {
                    float theta = MathHelper.PiOver2 + MathHelper.Pi * k / capSegments;
                    vertices[v++] = RimVertex(theta, 0, line);
                }
                for (int k = 0; k <= capSegments; k++)
                {
                    float theta = -MathHelper.PiOver2 + MathHelper.Pi * k / capSegments;
                    vertices[v++] = RimVertex(theta, 1, line);
                }

                // Triangles turn clockwise on screen, the face XNA draws by default.
                for (int k = 0; k < capSegments; k++)
                {
                    n = AddTriangle(n, spine0, cap0 + k + 1, cap0 + k);
                    n = AddTriangle(n, spine1, cap1 + k + 1, cap1 + k);
                }
                int top0 = cap0;
                int bottom0 = cap0 + capSegments;
                int bottom1 = cap1;
                int top1 = cap1 + capSegments;
                n = AddTriangle(n, spine0, top0, top1);
                n = AddTriangle(n, spine0, top1, spine1);
                n = AddTriangle(n, spine0, spine1, bottom1);
                n = AddTriangle(n, spine0, bottom1, bottom0);
            }
        }

        private static RoundLineVertex RimVertex(float theta, float trans, int line)
        {
            Vector3 direction = new Vector3((float)Math.Cos(theta), (float)Math.Sin(theta), 0);
            return new RoundLineVertex(direction, new Vector2(1, theta), new Vector2(1, trans), line);
        }

        private int AddTriangle(int n, int a, int b, int c)
        {
            indices[n++] = (short)a;
            indices[n++] = (short)b;
            indices[n++] = (short)c;
            return n;
        }

        /// <summary>
        /// Lines are in the space of viewProj (see RoundLine.ToScreenCoordinates); radius is the
        /// half thickness in the same units. Lines go by batches of linesPerBatch, one draw each.
        /// </summary>
        public void Draw(List<RoundLine> lines, float radius, Color color, Matrix viewProj, float time, string technique)
        {
            effect.Parameters["viewProj"].SetValue(viewProj);
            effect.Parameters["time"].SetValue(time);
            effect.Parameters["lineRadius"].SetValue(radius);
            effect.Parameters["lineColor"].SetValue(color.ToVector4());
            effect.CurrentTechnique = effect.Techniques[technique];

            for (int first = 0; first < lines.Count; first += linesPerBatch)
            {
                int count = Math.Min(linesPerBatch, lines.Count - first);
                for (int i = 0; i < count; i++)
                {
                    // (x0, y0, length, angle): the P0 end and how the unit line is stretched and
                    // turned to reach P1.
                    RoundLine line = lines[first + i];
                    Vector2 delta = line.P1 - line.P0;
                    instanceData[i] = new Vector4(line.P0.X, line.P0.Y, delta.Length(), (float)Math.Atan2(delta.Y, delta.X));
                }
                effect.Parameters["instanceData"].SetValue(instanceData);

                effect.Begin();
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    device.VertexDeclaration = vertexDeclaration;
                    device.DrawUserIndexedPrimitives<RoundLineVertex>(PrimitiveType.TriangleList,
                        vertices, 0, count * verticesPerLine, indices, 0, count * primitivesPerLine);
                    pass.End();
                }
                effect.End();
            }
        }
    }
}
