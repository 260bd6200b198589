/*
 * Builds and draws a waving flag as a strip of 15 bands (32 vertices, 30 triangles). Its flat
 * geometry, texture coordinates and index list are computed once into static arrays. Each instance
 * keeps its own copy of the vertices. Update replaces that copy every frame while the animation
 * setting is on, or once with a phase-zero frame when it is off, and render draws the copy with a
 * lit, textured BasicEffect. Each rebuilt frame shifts rows of vertices along X by a cosine wave,
 * then recomputes vertex normals from the triangles so the lighting follows the folds.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace geo
{
    class AnimationFlag
    {
        /// <summary>
        /// Static initializers run in textual order, so center, rotationForMyFormat and
        /// verticesAsInBlender must stay above verticesAsInGeoGame, which reads them.
        /// </summary>
        private static Microsoft.Xna.Framework.Vector3 center = new Vector3(posX, -0.75f, 1);

        // These flat numbers must be latched to the same 3d rendering large numbers used to define the Globe.
        private static Matrix rotationForMyFormat = Matrix.CreateRotationY(MathHelper.Pi);
        /// <summary>
        /// With halfSizeOfSide 0.5 the corners are (0.25, -0.25, 1.5), (0.25, -1.25, 1.5), (0.25,
        /// -1.25, 0.5) and (0.25, -0.25, 0.5).
        /// </summary>
        private static Vector3[] verticesAsInBlender = new Vector3[] {
            new Vector3(posX, center.Y +halfSizeOfSide, center.Z +halfSizeOfSide),
            new Vector3(posX, center.Y -halfSizeOfSide, center.Z +halfSizeOfSide),
            new Vector3(posX, center.Y -halfSizeOfSide, center.Z -halfSizeOfSide),
            new Vector3(posX, center.Y +halfSizeOfSide, center.Z -halfSizeOfSide),
        };
        /// <summary>
        /// A half turn about Y negates X and Z, so corner 0 becomes about (-0.25, -0.25, -1.5).
        /// </summary>
        private static Vector3[] verticesAsInGeoGame = TransformV3Array(verticesAsInBlender, rotationForMyFormat);

        private static Vector3 meshNormal = new Vector3(-1, 0f, 0f);
        /// <summary>
        /// Inset by 0.0025 from each texture edge, so uvTex[0] is (0.9975, 0.0025) and uvTex[3] is
        /// (0.9975, 0.9975).
        /// </summary>
        private static Vector2[] uvTex = new Vector2[] {
            new Vector2(1 - uvOffsetFromMax, 0 + uvOffsetFromMax),
            new Vector2(0 + uvOffsetFromMax, 0 + uvOffsetFromMax),
            new Vector2(0 + uvOffsetFromMax, 1 - uvOffsetFromMax),
            new Vector2(1 - uvOffsetFromMax, 1 - uvOffsetFromMax),
        };

        /// <summary>
        /// Initialized in constructor
        /// </summary>
        Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture[] arrayForThisInstance;
        /// <summary>
        /// Initialized in constructor, not modified afterwards~
        /// </summary>
        static Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture[] vertexStaticArray;
        static int[] indexArray;
        static Vector3 lightDirection;

        /// <summary>
        /// False means the still frame must be rebuilt the next time Update runs with animation
        /// off.
        /// </summary>
        bool arrayNoAnimIsBuild; //init not required.

        private const int nbBandes = 15;
        private const float halfSizeOfSide = 0.5f;
        private const float posX = 0.25f;
        private const float uvOffsetFromMax = 0.0025f;
        /// <summary>
        /// 2 * nbBandes is also 30, the index of the last row's first vertex, which
        /// buildVertexPositionTexture uses as such.
        /// </summary>
        private const int nbTriangles = nbBandes * 2;
        private const int nbVertex = (nbBandes + 1) * 2;//32
        private const int nbVertexDividedByTwo = nbVertex / 2;
        private const float flagOndulationMax = 0.08f;
        /// <summary>
        /// Frames per wave cycle.
        /// </summary>
        private const int pulseNbFrames = 90;
        /// <summary>
        /// Only row 0 (ratio 0/16) falls at or below this, so it alone stays fixed at the attached
        /// edge.
        /// </summary>
        private const float ratioBeforeOndulation = 0.03f;


        private const float rangeMaxForAngle = MathHelper.TwoPi * 2;
        GeoGame game;
        GraphicsDevice graphicsD;
        BasicEffect effect;
        VertexDeclaration vDeclTexture;
        int frameCounter;
        static AnimationFlag()
        {
            vertexStaticArray = buildVertexPositionTexture();
            indexArray = buildIndexArray();

            lightDirection = Vector3.Normalize(new Vector3(-1f, 0f, 0.2f));
        }
        public AnimationFlag(GeoGame game)
            : base()
        {
            this.game = game;
            graphicsD = game.GraphicsDevice;

            effect = new BasicEffect(graphicsD, null);
            effect.LightingEnabled = true;
            effect.DirectionalLight0.Enabled = true;
            effect.DirectionalLight0.DiffuseColor = Vector3.One;
            effect.DirectionalLight0.SpecularColor = Vector3.One * 0.05f;
            effect.DirectionalLight0.Direction = lightDirection;
            effect.DirectionalLight1.Enabled = false;
            effect.DirectionalLight2.Enabled = false;

            // The declaration is set on the device only here; render does not set it again before
            // drawing.
            vDeclTexture = new VertexDeclaration(graphicsD, VertexPositionNormalTexture.VertexElements);

            graphicsD.VertexDeclaration = vDeclTexture;
            // A private copy, so rebuilding this instance's vertices leaves the shared static
            // array as it is.
            arrayForThisInstance = vertexStaticArray.ToArray();

            frameCounter = 0;
            reset();
        }

        /// <summary>
        /// Lays out 16 rows of two vertices, one band (1/15 of the side, downward in Y) apart: even
        /// indices follow corner 0 and odd ones corner 3. U steps by (uvTex[1] - uvTex[0]) / 15 per
        /// row while each column keeps its own V, so the texture's U axis runs along the bands.
        /// </summary>
        private static VertexPositionNormalTexture[] buildVertexPositionTexture()
        {
            VertexPositionNormalTexture[] vertexPosNormTex = new VertexPositionNormalTexture[nbVertex];
            Vector3 yHeightFlag = (verticesAsInGeoGame[1] - verticesAsInGeoGame[0]) * (1.0f / nbBandes);
            Vector3 corner = verticesAsInGeoGame[0];
            Vector3 corner2 = verticesAsInGeoGame[0] + yHeightFlag;
            Vector3 corner3 = verticesAsInGeoGame[3];
            Vector3 corner4 = verticesAsInGeoGame[3] + yHeightFlag;

            Vector2 uvoffset = (uvTex[1] - uvTex[0]) * (1.0f / nbBandes);
            Vector2 uv = uvTex[0];
            Vector2 uv2 = uvTex[0] + uvoffset;
            Vector2 uv3 = uvTex[3];
            Vector2 uv4 = uvTex[3] + uvoffset;

            for (int i = 0; i < nbBandes; ++i)
            {
                int index = i * 2;
                vertexPosNormTex[index] = new VertexPositionNormalTexture(corner, meshNormal, uv);
                vertexPosNormTex[index + 1] = new VertexPositionNormalTexture(corner3, meshNormal, uv3);
                
                
                // corner2 and corner4 are one band ahead, so on the last pass they fill row 15 at
                // indices 30 and 31.
                if (i == nbBandes - 1)
                {//at the end dont't forget to add the 2 last corners...
                    vertexPosNormTex[nbTriangles] = new VertexPositionNormalTexture(corner2, meshNormal, uv2);
                    vertexPosNormTex[nbTriangles + 1] = new VertexPositionNormalTexture(corner4, meshNormal, uv4);
                }
                corner += yHeightFlag;
                corner2 += yHeightFlag;
                corner3 += yHeightFlag;
                corner4 += yHeightFlag;

                uv += uvoffset;
                uv2 += uvoffset;
                uv3 += uvoffset;
                uv4 += uvoffset;
            }
            return vertexPosNormTex;
        }

        /// <summary>
        /// Band i joins row i to row i+1 with triangles (2i, 2i+1, 2i+2) and (2i+2, 2i+1, 2i+3);
        /// for band 0 that is 0, 1, 2, 2, 1, 3. Both triangles share one winding, so
        /// generateNormalsForLighting puts all their normals on the same side.
        /// </summary>
        private static int[] buildIndexArray()
        {   
            // Three indices per triangle.
            int[] indexArr = new int[nbTriangles * 3];
            for (int i = 0; i < nbBandes; i++)
            {
                int indexN = i * 6;
                int index = i * 2;
                indexArr[indexN] = index;
                indexArr[indexN + 1] = index + 1;
                indexArr[indexN + 2] = index + 2;
                indexArr[indexN + 3] = index + 2;
                indexArr[indexN + 4] = index + 1;
                indexArr[indexN + 5] = index + 3;
            }
            return indexArr;
        }


        public void render(Matrix transform, Texture2D tex, Matrix viewMatrix, Matrix projMatrix)
        {
            effect.World = transform;
            effect.View = viewMatrix;
            effect.Projection = projMatrix;
            effect.TextureEnabled = true;
            effect.Texture = tex;
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                // Culling is off during the draw so both faces of the flag show, and the previous
                // mode is put back afterwards.
                CullMode old = graphicsD.RenderState.CullMode;
                graphicsD.RenderState.CullMode = CullMode.None;
                graphicsD.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, arrayForThisInstance, 0, arrayForThisInstance.Length, indexArray, 0, nbTriangles);
                graphicsD.RenderState.CullMode = old;
                pass.End();
            }
            effect.End();
        }

        private static Vector3[] TransformV3Array(Vector3[] array, Matrix transform)
        {
            Vector3[] newArray = new Vector3[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                newArray[i] = Vector3.Transform(array[i], transform);
            }
            return newArray;
        }


        public void reset()
        {
            arrayNoAnimIsBuild = false;
        }

        /// <summary>
        /// The side is read only when a frame is rebuilt, so with animation off a change of side
        /// appears only after reset.
        /// </summary>
        public void Update(GameTime gameTime, bool isFlagFixedOnTheRight)
        {
            if (!game.userData.settings.optionsFlagAnimActif)
            {
                if (!arrayNoAnimIsBuild)
                {
                    arrayForThisInstance = UpdateNoAnim(isFlagFixedOnTheRight);
                    arrayNoAnimIsBuild = true;
                }
            }
            else
            {
                // Phase in [0, 1): a frameCounter of 45 gives 0.5, which is half a wave cycle.
                float pulseRatio = (float)(frameCounter % pulseNbFrames) / ((float)pulseNbFrames);
                // The flat frame is built again when animation is turned off.
                reset();
                arrayForThisInstance = UpdateAnim(pulseRatio, gameTime, isFlagFixedOnTheRight);
                frameCounter = (frameCounter + 1) % pulseNbFrames;
            }
        }

        /// <summary>
        /// The still frame is the wave at phase zero, so it keeps its folds rather than lying flat.
        /// </summary>
        private VertexPositionNormalTexture[] UpdateNoAnim(bool isFlagFixedOnTheRight)
        {
            TimeSpan zeroTime = new TimeSpan();
            GameTime zeroGameTime = new GameTime(zeroTime, zeroTime, zeroTime, zeroTime);
            return UpdateAnim(0, zeroGameTime, isFlagFixedOnTheRight);
        }

        /// <summary>
        /// Starts from a fresh flat copy and walks the 16 rows from the fixed end: upward from
        /// index 0 when isFlagFixedOnTheRight is false, downward from 31 when true; previous is the
        /// right vertex of the row before. Both vertices of a row get the same X, so each row moves
        /// as a whole.
        /// </summary>
        private static VertexPositionNormalTexture[] UpdateAnim(float pulseRatio, GameTime gameTime, bool isFlagFixedOnTheRight)
        {
            VertexPositionNormalTexture[] newArray; 
            float flagPulse = MathHelper.TwoPi * pulseRatio;
            bool firstAngle;
            float currentOffsetX = 0; //(left or right) column offset for flag range corners
            float currentPosXRatio = 0; //for flag up and down
            float angle, posYRatio, sinus, currentOffsetXFlag;




            newArray = vertexStaticArray.ToArray(); //array.ToArray() is the recopy method
            firstAngle = false;
            for (int i = 0; i < nbVertexDividedByTwo; ++i)
            {
                int left, right, previous;
                if (!isFlagFixedOnTheRight)
                {//it's flying on the left
                    int indexLeft = i * 2;
                    left = indexLeft;
                    right = indexLeft + 1;
                    previous = indexLeft - 1;
                }
                else
                {//flying on the right
                    int indexLeft = nbVertex-1 - i * 2;
                    left = indexLeft;
                    right = indexLeft-1;
                    previous = indexLeft + 1;
                }
                posYRatio = i / ((float)nbVertexDividedByTwo); //here nbVertex/2 is nbbandes+1 ...

                if (posYRatio > ratioBeforeOndulation)
                {
                    // The first moving row (i = 1, ratio 0.0625) sets the reference: its ratio is
                    // subtracted from later rows, so the wave angle there is pi/2.
                    if (firstAngle == false)
                    {
                        currentPosXRatio = posYRatio;
                        currentOffsetX = newArray[previous].Position.X;
                    }
                    posYRatio -= currentPosXRatio;
                    angle = posYRatio * rangeMaxForAngle + MathHelper.PiOver2;
                    // Subtracting flagPulse shifts the wave along the rows as pulseRatio grows, so
                    // the wave travels from frame to frame.
                    sinus = (float)Math.Cos((double)(angle - flagPulse));

                    currentOffsetXFlag = sinus * flagOndulationMax;
                    if (firstAngle == false)
                    {
                        // The base X is the first moving row's own X minus its offset, so that row
                        // stays put and each later row moves by its own offset minus that one.
                        // Example at pulseRatio 0.25 (flagPulse pi/2): row 1 has cos(0) = 1, an
                        // offset of 0.08 and a base of about -0.33. Row 2 has angle 3pi/4 and
                        // cos(pi/4) about 0.707, giving an offset of about 0.057 and an X of about
                        // -0.273.
                        currentOffsetX = newArray[left].Position.X - currentOffsetXFlag;
                        firstAngle = true;
                    }
                    newArray[left].Position.X = currentOffsetX + currentOffsetXFlag;
                    newArray[right].Position.X = currentOffsetX + currentOffsetXFlag;//largeur
                }
                newArray = generateNormalsForLighting(newArray);
            }//for
            return newArray;
        }//fn

        /// <summary>
        /// Resets the normals to zero and recomputes them from the triangles.
        /// </summary>
        /// <param name="array">vertices to update</param>
        /// <returns>the same array with normals updated</returns>
        private static VertexPositionNormalTexture[] generateNormalsForLighting(VertexPositionNormalTexture[] array)
        {
            //normales to 0
            for (int i = 0; i < array.Length; i++)
            {
                array[i].Normal = Vector3.Zero;
            }

            int nbTriangles = indexArray.Length / 3;
            for (int i = 0; i < nbTriangles; i++)
            {
                int indiceOfFirstIndice = i * 3;
                Vector3 vecA = array[indexArray[indiceOfFirstIndice + 1]].Position - array[indexArray[indiceOfFirstIndice]].Position;
                Vector3 vecB = array[indexArray[indiceOfFirstIndice + 2]].Position - array[indexArray[indiceOfFirstIndice]].Position;
                // Cross(vecB, vecA) sets the side. For the flat band 0 triangle, vecA is (0, 0, 1)
                // and vecB is (0, -1/15, 0), giving about (-1, 0, 0). Swapping the operands would
                // flip every normal.
                Vector3 normal = Vector3.Normalize(Vector3.Cross(vecB, vecA));
                // A zero-area triangle has a zero cross product, which normalizes to NaN, so it is
                // skipped and adds nothing to its vertices.
                if (!Single.IsNaN(normal.X))
                {
                    array[indexArray[indiceOfFirstIndice]].Normal += normal;
                    array[indexArray[indiceOfFirstIndice + 1]].Normal += normal;
                    array[indexArray[indiceOfFirstIndice + 2]].Normal += normal;
                }
            }
            for (int i = 0; i < array.Length; ++i)
            {
                // Each vertex sums up to three unit face normals, so it is brought back to unit
                // length for lighting.
                array[i].Normal.Normalize();
            }
            return array;
        }

    }
}
