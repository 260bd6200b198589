/*
 * Builds and draws a waving, textured, lit flag made of a strip of 13 bands (28 vertices, 26
 * triangles). The vertex and index layouts are computed once into static arrays. Each instance
 * keeps its own copy of the vertices, and Update rebuilds that copy from the static layout. It
 * shifts each vertex pair along X with a cosine wave whose phase cycles over 90 frames, then
 * recomputes smooth normals for the directional light. When the user setting turns animation off,
 * a single pose at phase zero is built and kept until reset is called. render draws whatever pose
 * Update last produced, with culling off so both faces show.
 */
using System;
using Microsoft.Xna.Framework;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace geo
{
	class AnimationFlag
	{
		/// <summary>
		/// Half the edge of the flag quad: the quad is one unit square, centred on center, in the
		/// plane x = posX.
		/// </summary>
		private const float halfSizeOfSide = 1f / 2f;
		private const float posX = 1f / 4f;

		/// <summary>
		/// UV inset that keeps sampling inside the texture edges, so coordinates run from 0.0025 to
		/// 0.9975.
		/// </summary>
		private const float uvOffsetFromMax = 1f / 400f;

		/// <summary>
		/// 13 bands need two triangles each (26) and 14 vertex pairs (28 vertices).
		/// nbVertexDividedByTwo (14) is the number of pairs the wave loop walks.
		/// </summary>
		private const int nbBandes = 13;
		private const int nbTriangles = 2 * nbBandes;
		private const int nbVertex = 2 * (nbBandes + 1);
		private const int nbVertexDividedByTwo = nbVertex / 2;

		/// <summary>
		/// The wave moves a pair at most 0.08 either side of its reference X. The phase repeats
		/// every 90 frames, and the spatial phase grows by 4π per unit of ratioFlag.
		/// </summary>
		private const float flagOndulationMax = 0.08f;
		private const int pulseNbFrames = 90;
		private const float ratioBeforeOndulation = 0.03f;
		private const float rangeMaxForAngle = (float)Math.PI * 4.0f;

		private static Vector3 center = new Vector3 (posX, -2f / 4f - 1f / 4f, 1f);
		/// <summary>
		/// A half turn about Y maps (x, y, z) to (-x, y, -z), so the quad lands at x = -0.25 with Z
		/// from -1.5 to -0.5. Static initialisers run in textual order, so the corners and the
		/// rotation must stay declared above verticesAsInGeoGame.
		/// </summary>
		private static Matrix rotationForMyFormat = Matrix.CreateRotationY (MathHelper.Pi);
		private static Vector3[] verticesAsInBlender = new Vector3[]{
			new Vector3 (posX, center.Y + halfSizeOfSide, center.Z + halfSizeOfSide),
			new Vector3 (posX, center.Y - halfSizeOfSide, center.Z + halfSizeOfSide),
			new Vector3 (posX, center.Y - halfSizeOfSide, center.Z - halfSizeOfSide),
			new Vector3 (posX, center.Y + halfSizeOfSide, center.Z - halfSizeOfSide)
		};
		private static Vector3[] verticesAsInGeoGame = TransformV3Array (verticesAsInBlender, rotationForMyFormat);

		private static Vector3 meshNormal = new Vector3(-1, 0, 0);

		private static Vector2[] uvTex = new Vector2[]{
			new Vector2 (1 - uvOffsetFromMax, uvOffsetFromMax),
			new Vector2 (uvOffsetFromMax, uvOffsetFromMax),
			new Vector2 (uvOffsetFromMax, 1 - uvOffsetFromMax),
			new Vector2 (1 - uvOffsetFromMax, 1 - uvOffsetFromMax),
		};

		/// <summary>
		/// Pose drawn by render. It is replaced by a fresh array on each animated Update.
		/// </summary>
		private VertexPositionNormalTexture[] arrayForThisInstance;
		private static VertexPositionNormalTexture[] vertexStaticArray = buildVertexPositionTexture();

		private static int[] indexArray = buildIndexArray();

		/// <summary>
		/// True once the pose without animation exists. reset clears it so the next non-animated
		/// Update rebuilds it.
		/// </summary>
		private bool arrayNoAnimIsBuild;

		private GeoGame game;
		private GraphicsDevice graphicsD;
		private BasicEffect effect;
		private VertexDeclaration vDeclTexture;

		private static Vector3 lightDirection = Vector3.Normalize(new Vector3 (-1, 0, 0.2f));

		/// <summary>
		/// Frame index within the wave period, kept in 0..89 by Update.
		/// </summary>
		int frameCounter;

		public AnimationFlag (GeoGame game)
		{
			this.game = game;
			this.graphicsD = game.GraphicsDevice;

			// One white diffuse light with faint specular; the other two lights are off.
			this.effect = new BasicEffect (this.graphicsD, null);
			this.effect.LightingEnabled = true;
			this.effect.DirectionalLight0.Enabled = true;
			effect.DirectionalLight0.DiffuseColor = Vector3.One;	
			effect.DirectionalLight0.SpecularColor = Vector3.One * 0.05f;
			effect.DirectionalLight0.Direction  = lightDirection;
			effect.DirectionalLight1.Enabled = false;
			effect.DirectionalLight2.Enabled = false;

			// The device's vertex declaration is set here only, not in render.
			this.vDeclTexture = new VertexDeclaration (this.graphicsD, VertexPositionNormalTexture.VertexElements);
			this.graphicsD.VertexDeclaration = vDeclTexture;

			// ToArray copies the struct array, so waving this instance never changes the shared
			// static vertices.
			this.arrayForThisInstance = vertexStaticArray.ToArray ();

			frameCounter = 0;
			reset ();
		}

		private static VertexPositionNormalTexture[] buildVertexPositionTexture()
		{
			VertexPositionNormalTexture[] tableauVertex = new VertexPositionNormalTexture[nbVertex];

			// The strip advances from corner 0 towards corner 1 in 13 equal steps, (0, -1, 0)/13
			// per band in game space. Pair i holds corners 0 and 3 moved i steps, so each pair
			// spans the quad's Z width.
			Vector3 increment = (verticesAsInGeoGame [1] - verticesAsInGeoGame [0]) * (1.0f / (float)nbBandes);
			Vector3 v0 = verticesAsInGeoGame [0];
			Vector3 v1 = verticesAsInGeoGame [0] + increment;
			Vector3 v3 = verticesAsInGeoGame [3];
			Vector3 v2 = verticesAsInGeoGame [3] + increment;

			// U runs from 0.9975 down to 0.0025 in the same 13 steps while V stays at the inset
			// edges, so the texture spans the strip once.
			Vector2 uvIncrement = (uvTex [1] - uvTex [0]) * (1.0f / (float)nbBandes);
			Vector2 uv0 = uvTex [0];
			Vector2 uv1 = uvTex [0] + uvIncrement;
			Vector2 uv3 = uvTex [3];
			Vector2 uv2 = uvTex [3] + uvIncrement;

			for (int i = 0; i < nbBandes; i++)
			{
				tableauVertex [2 * i] = new VertexPositionNormalTexture (v0, meshNormal, uv0);
				tableauVertex [2 * i + 1] = new VertexPositionNormalTexture (v3, meshNormal, uv3);

				// The last band also writes the closing pair at 26 and 27. After 12 increments, v1
				// and v2 equal corners 0 and 3 moved 13 steps.
				if (i == (nbBandes - 1))
				{
					tableauVertex [nbTriangles] = new VertexPositionNormalTexture (v1, meshNormal, uv1);
					tableauVertex [nbTriangles+1] = new VertexPositionNormalTexture (v2, meshNormal, uv2);
				}

				v0 += increment;
				v1 += increment;
				v3 += increment;
				v2 += increment;

				uv0 += uvIncrement;
				uv1 += uvIncrement;
				uv3 += uvIncrement;
				uv2 += uvIncrement;
			}

			return tableauVertex;
		}

		private static int[] buildIndexArray()
		{
			int[] indices = new int[nbTriangles * 3];

			for (int i = 0; i < nbBandes; i++)
			{
				// Band i joins pairs i and i+1 as triangles (2i, 2i+1, 2i+2) and (2i+2, 2i+1,
				// 2i+3). For example, band 0 gives 0,1,2 and 2,1,3.
				int basePos = 6 * i;
				int basePos2 = 2 * i;

				indices [basePos]	  = basePos2;
				indices [basePos + 1] = basePos2 + 1;
				indices [basePos + 2] = basePos2 + 2;
				indices [basePos + 3] = basePos2 + 2;
				indices [basePos + 4] = basePos2 + 1;
				indices [basePos + 5] = basePos2 + 3;
			}

			return indices;
		}
		 
		public void render(Matrix transform, Texture2D tex, Matrix viewMatrix, Matrix projMatrix)
		{
			this.effect.World = transform;
			this.effect.View = viewMatrix;
			this.effect.Projection = projMatrix;
			this.effect.TextureEnabled = true;
			this.effect.Texture = tex;

			this.effect.Begin ();

			foreach (var pass in this.effect.CurrentTechnique.Passes)
			{
				pass.Begin ();

				// Culling is turned off only around this draw so the back of the flag shows too,
				// then restored for the rest of the scene.
				CullMode savedMode = this.graphicsD.RenderState.CullMode;
				this.graphicsD.RenderState.CullMode = CullMode.None;

				graphicsD.DrawUserIndexedPrimitives<VertexPositionNormalTexture> (
					PrimitiveType.TriangleList, 
					this.arrayForThisInstance, 0, this.arrayForThisInstance.Length,  
					indexArray, 0, nbTriangles);

				this.graphicsD.RenderState.CullMode = savedMode;

				pass.End ();
			}

			this.effect.End ();
		}

		private static Vector3[] TransformV3Array(Vector3[] array, Matrix transform)
		{
			Vector3[] newArray = new Vector3[array.Length];
			for (int i = 0; i < array.Length; i++)
				newArray [i] = Vector3.Transform (array [i], transform);
			return newArray;
		}

		public void reset()
		{
			this.arrayNoAnimIsBuild = false;
		}

		public void Update(GameTime gameTime, bool isFlagFixedOnTheRight)
		{
			// With animation off, the pose is built once and reused until reset() is called.
			// Toggling the option back on resumes the wave from the stored frameCounter, and
			// clears the pose so that turning it off again rebuilds it.
			if (!this.game.userData.settings.optionsFlagAnimActif) 
			{
				if (!this.arrayNoAnimIsBuild) 
				{
					this.arrayForThisInstance = UpdateNoAnim (isFlagFixedOnTheRight);
					this.arrayNoAnimIsBuild = true;
				}
			} 
			else 
			{
				// pulseRatio runs 0, 1/90 … 89/90. Frame 45 shifts the wave by half a turn.
				float pulseRatio = (frameCounter % pulseNbFrames) / (float)pulseNbFrames;
				reset ();
				this.arrayForThisInstance = UpdateAnim (pulseRatio, gameTime, isFlagFixedOnTheRight);
				frameCounter = (frameCounter + 1) % pulseNbFrames;
			}
		}

		private VertexPositionNormalTexture[] UpdateNoAnim(bool isFlagFixedOnTheRight)
		{
			// The still pose is the wave evaluated at phase 0 with a zero GameTime.
			TimeSpan tempsNul = new TimeSpan (0);
			GameTime gameTime = new GameTime (tempsNul, tempsNul, tempsNul, tempsNul);
			float ratioSansPulee = 0.0f;
			return UpdateAnim (ratioSansPulee, gameTime, isFlagFixedOnTheRight);
		}
			
		private static VertexPositionNormalTexture[] UpdateAnim(float pulseRatio, GameTime gameTime, bool isFlagFixedOnTheRight)
		{
			// Each pose starts from the flat static vertices, so offsets never build up across
			// frames.
			var arrayForThisInstance = vertexStaticArray.ToArray ();
			float angle = (float)Math.PI * 2.0f * pulseRatio;
			bool affected = false;
			float originalX = 0f, interpolationOrigin = 0f;
			for (int i = 0; i < nbVertexDividedByTwo; i++)
			{
				int i1, i2, previous;
				// Pairs are walked from the fixed edge outwards: up from index 0, or down from 27
				// when the flag is fixed on the right. previous is the vertex just before i1 in
				// that walk.
				if (!isFlagFixedOnTheRight) 
				{
					i1 = 2 * i;
					i2 = i1 + 1;
					previous = i1 - 1;
				} 
				else
				{
					i1 = (nbVertex - 1) - (2 * i);
					i2 = i1 - 1;
					previous = i1 + 1;
				}

				float ratioFlag = (float)i / (float)nbVertexDividedByTwo;

				// Columns before this ratio stay still; with 14 steps this excludes only i = 0
				// (ratio 0), so the fixed edge keeps its position.
				if (ratioFlag > ratioBeforeOndulation)
				{
					// The first displaced pair (i = 1) becomes the phase origin, so its ratioFlag
					// restarts at 0.
					if (!affected) 
					{
						interpolationOrigin = ratioFlag;
						originalX = arrayForThisInstance [previous].Position.X;
					}

					ratioFlag -= interpolationOrigin;
					// Example at pulseRatio 0: pair 1 has phase π/2, so its offset is
					// 0.08·cos(π/2) = 0. Pair 2 has phase π/2 + 4π/14 ≈ 2.47, giving an offset of
					// about -0.063.
					float anglePourThisI = ratioFlag * rangeMaxForAngle + (float)Math.PI / 2;

					float decalage = flagOndulationMax * (float)Math.Cos (anglePourThisI - angle);

					// originalX is chosen so the first displaced pair keeps its rest X at any
					// phase. Later pairs sit at originalX plus their own offset; in the example,
					// pair 2 lands near -0.313.
					if (!affected) 
					{
						originalX = arrayForThisInstance [i1].Position.X - decalage;
						affected = true;
					}
					// Both vertices of a pair move together, so the flag bends only along X,
					// across its own plane.
					arrayForThisInstance [i1].Position.X = originalX + decalage;
					arrayForThisInstance [i2].Position.X = originalX + decalage;
				}
				// Normals are recomputed in place on the same array, so the returned pose carries
				// normals for its final shape.
				arrayForThisInstance = generateNormalsForLighting (arrayForThisInstance);
			}

			return arrayForThisInstance;
		}

		/// <summary>
		/// Smooth per-vertex normals: each triangle's unit normal is added to its three vertices,
		/// then the sums are normalised.
		/// </summary>
		private static VertexPositionNormalTexture[] generateNormalsForLighting(VertexPositionNormalTexture[] array)
		{
			//resetting normal values to (0, 0, 0)
			for (int i = 0; i < array.Length; i++)
				array[i].Normal = Vector3.Zero;

			//calculating normals for each triangle
			//then add for each vertex have the mean of all triangle normal it is part of
			for (int i = 0; i < indexArray.Length / 3; i++)
			{
				int startIndex = 3 * i;
				Vector3 edge1 = array[indexArray[startIndex + 1]].Position - array[indexArray[startIndex]].Position;
				Vector3 edge2 = array[indexArray[startIndex + 2]].Position - array[indexArray[startIndex]].Position;
				Vector3 triangleNormal = Vector3.Normalize(Vector3.Cross(edge2, edge1));//do edge2 X edge1 to get the normal facing front

				if (Single.IsNaN(triangleNormal.X))
					continue;//meaning our triangle is a line

				array[indexArray[startIndex]].Normal += triangleNormal;
				array[indexArray[startIndex + 1]].Normal += triangleNormal;
				array[indexArray[startIndex + 2]].Normal += triangleNormal;
			}

			//finally normalize all the values
			for (int i = 0; i < array.Length; i++)
				array[i].Normal.Normalize();

			return array;
		}
	}
}
