// Stand-in for the XNA Framework 3.1 graphics (Microsoft.Xna.Framework.Graphics). XNA is not
// served and does not run here. No pixel is drawn: devices, textures, effects, models and render
// states accept the calls and keep the values set on them. SpriteBatch records the texts drawn
// so that Game can print them after each frame.
using System;
using System.Collections.Generic;
using System.Text;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum CullMode { None, CullClockwiseFace, CullCounterClockwiseFace }
    public enum PrimitiveType { PointList = 1, LineList = 2, LineStrip = 3, TriangleList = 4, TriangleStrip = 5, TriangleFan = 6 }
    public enum SpriteBlendMode { None, AlphaBlend, Additive }
    public enum SpriteSortMode { Deferred, Immediate, Texture, BackToFront, FrontToBack }
    public enum SaveStateMode { None, SaveState }
    [Flags]
    public enum SpriteEffects { None = 0, FlipHorizontally = 1, FlipVertically = 256 }
    public enum TextureUsage { None = 0 }
    public enum SurfaceFormat { Color = 1 }
    public enum TextureAddressMode { Wrap = 1, Mirror = 2, Clamp = 3 }
    public enum VertexElementFormat { Single = 0, Vector2 = 1, Vector3 = 2, Vector4 = 3, Color = 4 }
    public enum VertexElementMethod { Default = 0 }
    public enum VertexElementUsage { Position = 0, Normal = 3, TextureCoordinate = 5, Color = 10 }
    public enum ImageFileFormat { Png = 3 }

    public struct Color
    {
        public byte R, G, B, A;

        public Color(byte r, byte g, byte b) { R = r; G = g; B = b; A = 255; }
        public Color(byte r, byte g, byte b, byte a) { R = r; G = g; B = b; A = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public Color(float r, float g, float b, float a) { R = ToByte(r); G = ToByte(g); B = ToByte(b); A = ToByte(a); }
        public Color(Color rgb, byte a) { R = rgb.R; G = rgb.G; B = rgb.B; A = a; }
        public Color(Color rgb, float a) { R = rgb.R; G = rgb.G; B = rgb.B; A = ToByte(a); }

        static byte ToByte(float f) { return (byte)Math.Round(MathHelper.Clamp(f, 0, 1) * 255); }

        public Vector3 ToVector3() { return new Vector3(R / 255f, G / 255f, B / 255f); }
        public Vector4 ToVector4() { return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f); }

        public static Color TransparentWhite { get { return new Color(255, 255, 255, 0); } }
        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color Green { get { return new Color(0, 128, 0); } }
        public static Color Blue { get { return new Color(0, 0, 255); } }
        public static Color Yellow { get { return new Color(255, 255, 0); } }
        public static Color DarkGray { get { return new Color(169, 169, 169); } }
        public static Color GreenYellow { get { return new Color(173, 255, 47); } }
        public static Color LightGreen { get { return new Color(144, 238, 144); } }
        public static Color Magenta { get { return new Color(255, 0, 255); } }
        public static Color Maroon { get { return new Color(128, 0, 0); } }
        public static Color WhiteSmoke { get { return new Color(245, 245, 245); } }

        public static bool operator ==(Color a, Color b) { return a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A; }
        public static bool operator !=(Color a, Color b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Color && this == (Color)obj; }
        public override int GetHashCode() { return R | (G << 8) | (B << 16) | (A << 24); }
        public override string ToString() { return "{R:" + R + " G:" + G + " B:" + B + " A:" + A + "}"; }
    }

    public struct Viewport
    {
        public int X, Y, Width, Height;
        public float MinDepth, MaxDepth;
        public float AspectRatio { get { return Height == 0 ? 0 : (float)Width / Height; } }
    }

    public class DisplayMode
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public float AspectRatio { get { return (float)Width / Height; } }
    }

    public class GraphicsAdapter
    {
        static readonly GraphicsAdapter defaultAdapter = new GraphicsAdapter();
        /// <summary>
        /// The display mode is always 1920 by 1080 here, whatever the real screen, unlike XNA,
        /// which reports the adapter's current mode.
        /// </summary>
        readonly DisplayMode mode = new DisplayMode { Width = 1920, Height = 1080 };
        public static GraphicsAdapter DefaultAdapter { get { return defaultAdapter; } }
        public DisplayMode CurrentDisplayMode { get { return mode; } }
    }

    public class RenderState
    {
        public CullMode CullMode { get; set; }
        public bool DepthBufferEnable { get; set; }
    }

    public class SamplerState
    {
        public TextureAddressMode AddressU { get; set; }
        public TextureAddressMode AddressV { get; set; }
    }

    public class SamplerStateCollection
    {
        readonly SamplerState[] states = { new SamplerState(), new SamplerState(), new SamplerState(), new SamplerState() };
        public SamplerState this[int index] { get { return states[index]; } }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public SurfaceFormat BackBufferFormat { get; set; }
    }

    public class GraphicsDevice : IDisposable
    {
        readonly RenderState renderState = new RenderState();
        readonly SamplerStateCollection samplerStates = new SamplerStateCollection();

        internal GraphicsDevice(int width, int height)
        {
            Viewport = new Viewport { Width = width, Height = height, MaxDepth = 1 };
        }

        public Viewport Viewport { get; set; }
        public RenderState RenderState { get { return renderState; } }
        public SamplerStateCollection SamplerStates { get { return samplerStates; } }
        public VertexDeclaration VertexDeclaration { get; set; }
        public bool IsDisposed { get; private set; }
        public PresentationParameters PresentationParameters
        {
            get { return new PresentationParameters { BackBufferWidth = Viewport.Width, BackBufferHeight = Viewport.Height, BackBufferFormat = SurfaceFormat.Color }; }
        }

        /// <summary>
        /// Clear, ResolveBackBuffer and the primitive draws do nothing in this stub, so no back
        /// buffer exists and a resolve leaves the target texture's pixels unchanged.
        /// </summary>
        public void Clear(Color color) { }
        public void ResolveBackBuffer(ResolveTexture2D resolveTarget) { }
        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices,
            int[] indexData, int indexOffset, int primitiveCount) where T : struct { }
        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices,
            short[] indexData, int indexOffset, int primitiveCount) where T : struct { }
        public void Dispose() { IsDisposed = true; }
    }

    public struct VertexElement
    {
        public short Stream, Offset;
        public VertexElementFormat VertexElementFormat;
        public VertexElementMethod VertexElementMethod;
        public VertexElementUsage VertexElementUsage;
        public byte UsageIndex;

        public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod,
            VertexElementUsage elementUsage, byte usageIndex)
        {
            Stream = stream; Offset = offset; VertexElementFormat = elementFormat;
            VertexElementMethod = elementMethod; VertexElementUsage = elementUsage; UsageIndex = usageIndex;
        }
    }

    public class VertexDeclaration : IDisposable
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements) { Elements = elements; }
        public VertexElement[] Elements { get; private set; }
        public void Dispose() { }
    }

    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;
        public VertexPositionColor(Vector3 position, Color color) { Position = position; Color = color; }
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0)
        };
    }

    public struct VertexPositionNormalTexture
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;
        public VertexPositionNormalTexture(Vector3 position, Vector3 normal, Vector2 textureCoordinate)
        {
            Position = position; Normal = normal; TextureCoordinate = textureCoordinate;
        }
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };
    }

    public abstract class Texture : IDisposable
    {
        public string Name { get; set; }
        public object Tag { get; set; }
        public bool IsDisposed { get; private set; }
        /// <summary>
        /// Save writes no file here, unlike XNA, which saves the texture image to the given path.
        /// </summary>
        public void Save(string filename, ImageFileFormat format) { }
        public void Dispose() { IsDisposed = true; }
    }

    /// <summary>A texture that keeps its pixels in memory.</summary>
    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
        {
            GraphicsDevice = graphicsDevice;
            Width = width;
            Height = height;
            pixels = new Color[width * height];
        }

        /// <summary>
        /// numberLevels, usage and format are ignored, so the texture always has one level of Color
        /// pixels.
        /// </summary>
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, TextureUsage usage, SurfaceFormat format)
            : this(graphicsDevice, width, height) { }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        public void GetData<T>(T[] data) where T : struct { Array.Copy(pixels, data, Math.Min(pixels.Length, data.Length)); }

        /// <summary>Copies the part of the rectangle that lies on the texture; the rest of data stays as it is.</summary>
        public void GetData<T>(int level, Rectangle? rect, T[] data, int startIndex, int elementCount) where T : struct
        {
            Rectangle r = rect ?? new Rectangle(0, 0, Width, Height);
            for (int y = 0; y < r.Height; y++)
                for (int x = 0; x < r.Width && startIndex + y * r.Width + x < startIndex + elementCount; x++)
                    if (r.X + x < Width && r.Y + y < Height)
                        data[startIndex + y * r.Width + x] = (T)(object)pixels[(r.Y + y) * Width + r.X + x];
        }
        public void SetData<T>(T[] data) where T : struct { Array.Copy(data, pixels, Math.Min(pixels.Length, data.Length)); }
    }

    public class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(graphicsDevice, width, height) { }
    }

    /// <summary>A font with fixed metrics: every character is CharWidth wide, lines are LineSpacing apart.</summary>
    public class SpriteFont
    {
        public const int CharWidth = 16;
        public int LineSpacing { get; set; } = 32;

        public Vector2 MeasureString(string text)
        {
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string line in lines)
                longest = Math.Max(longest, line.TrimEnd('\r').Length);
            // Every character, space included, counts CharWidth wide, so "ab\r\ncd" measures 32 by
            // 64 with the default spacing, whereas XNA measures from each glyph's own width and
            // the font's spacing.
            return new Vector2(longest * CharWidth, lines.Length * LineSpacing);
        }

    }

    public class SpriteBatch : IDisposable
    {
        /// <summary>The texts drawn since the last frame was printed, with their colours.</summary>
        static readonly List<KeyValuePair<string, Color>> FrameTexts = new List<KeyValuePair<string, Color>>();

        internal static KeyValuePair<string, Color>[] TakeFrameTexts()
        {
            lock (FrameTexts)
            {
                KeyValuePair<string, Color>[] texts = FrameTexts.ToArray();
                FrameTexts.Clear();
                lastGlyph = null;
                return texts;
            }
        }

        public SpriteBatch(GraphicsDevice graphicsDevice) { GraphicsDevice = graphicsDevice; }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public string Name { get; set; }

        /// <summary>
        /// Begin and End keep no state here, so a Draw outside Begin and End or a second Begin is
        /// accepted, where XNA throws InvalidOperationException.
        /// </summary>
        public void Begin() { }
        public void Begin(SpriteBlendMode blendMode) { }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
        public void End() { }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) { }
        public void Draw(Texture2D texture, Vector2 position, Color color) { }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color) { }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color) { }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation,
            Vector2 origin, SpriteEffects effects, float layerDepth) { }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation,
            Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            // Of the texture overloads only this one, with a float scale, passes a string-tagged
            // texture on as a glyph, and the others ignore every texture.
            if (texture.Tag is string)
                RecordGlyph((string)texture.Tag, position, origin, color);
        }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation,
            Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) { }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color) { Record(text, color); }
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation,
            Vector2 origin, float scale, SpriteEffects effects, float layerDepth) { Record(text, color); }
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation,
            Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) { Record(text, color); }

        static void Record(string text, Color color)
        {
            // A null or empty text, or one with zero alpha, is dropped without error, while XNA's
            // DrawString throws ArgumentNullException for null text.
            if (color.A == 0 || string.IsNullOrEmpty(text))
                return;
            lock (FrameTexts)
            {
                FrameTexts.Add(new KeyValuePair<string, Color>(text, color));
                lastGlyph = null;
            }
        }

        static Vector2? lastGlyph;
        static Vector2 lastGlyphOrigin;

        /// <summary>
        /// A sprite whose texture is tagged with a string is a glyph of a bitmap font: the glyphs of
        /// one text (drawn one after another at the same position) are printed as one text, a new
        /// line where the origin moves down a line.
        /// </summary>
        static void RecordGlyph(string glyph, Vector2 position, Vector2 origin, Color color)
        {
            if (color.A == 0)
                return;
            lock (FrameTexts)
            {
                int last = FrameTexts.Count - 1;
                if (lastGlyph == position && FrameTexts[last].Value == color)
                    FrameTexts[last] = new KeyValuePair<string, Color>(
                        FrameTexts[last].Key + (origin.Y != lastGlyphOrigin.Y ? "\n" : "") + glyph, color);
                else
                    FrameTexts.Add(new KeyValuePair<string, Color>(glyph, color));
                lastGlyph = position;
                lastGlyphOrigin = origin;
            }
        }

        public void Dispose() { }
    }

    public class EffectParameter
    {
        public object Value { get; private set; }
        public void SetValue(Vector4 value) { Value = value; }
        public void SetValue(Vector4[] value) { Value = value; }
        public void SetValue(float value) { Value = value; }
        public void SetValue(Matrix value) { Value = value; }
    }

    /// <summary>Parameters and techniques of any name exist on first use.</summary>
    public class EffectParameterCollection
    {
        readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();
        /// <summary>
        /// An unknown name creates a new parameter here instead of giving null as XNA does, so a
        /// mistyped name is never noticed.
        /// </summary>
        public EffectParameter this[string name]
        {
            get
            {
                lock (parameters)
                {
                    EffectParameter p;
                    if (!parameters.TryGetValue(name, out p))
                        parameters[name] = p = new EffectParameter();
                    return p;
                }
            }
        }
    }

    public class EffectPass
    {
        public void Begin() { }
        public void End() { }
    }

    public class EffectTechnique
    {
        readonly List<EffectPass> passes = new List<EffectPass> { new EffectPass() };
        public EffectTechnique(string name) { Name = name; }
        public string Name { get; private set; }
        public IList<EffectPass> Passes { get { return passes; } }
    }

    public class EffectTechniqueCollection
    {
        readonly Dictionary<string, EffectTechnique> techniques = new Dictionary<string, EffectTechnique>();
        /// <summary>
        /// Likewise a technique of any name is created on first lookup, where XNA gives null for a
        /// name the effect does not define.
        /// </summary>
        public EffectTechnique this[string name]
        {
            get
            {
                lock (techniques)
                {
                    EffectTechnique t;
                    if (!techniques.TryGetValue(name, out t))
                        techniques[name] = t = new EffectTechnique(name);
                    return t;
                }
            }
        }
    }

    public class EffectPool { }

    public class Effect : IDisposable
    {
        readonly EffectParameterCollection parameters = new EffectParameterCollection();
        readonly EffectTechniqueCollection techniques = new EffectTechniqueCollection();

        public Effect(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
            // The effect starts on a technique named Default that no compiled effect code defines,
            // while XNA starts on the effect's first technique.
            CurrentTechnique = techniques["Default"];
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public EffectParameterCollection Parameters { get { return parameters; } }
        public EffectTechniqueCollection Techniques { get { return techniques; } }
        public EffectTechnique CurrentTechnique { get; set; }
        /// <summary>
        /// Begin, End and the passes' Begin and End do nothing, and parameter values are only
        /// stored.
        /// </summary>
        public void Begin() { }
        public void End() { }
        public void Dispose() { }
    }

    public class BasicDirectionalLight
    {
        public bool Enabled { get; set; }
        public Vector3 DiffuseColor { get; set; }
        public Vector3 SpecularColor { get; set; }
        public Vector3 Direction { get; set; }
    }

    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice device, EffectPool effectPool) : base(device)
        {
            DirectionalLight0 = new BasicDirectionalLight();
            DirectionalLight1 = new BasicDirectionalLight();
            DirectionalLight2 = new BasicDirectionalLight();
            Alpha = 1;
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public bool LightingEnabled { get; set; }
        public bool TextureEnabled { get; set; }
        public Texture2D Texture { get; set; }
        public float Alpha { get; set; }
        public Vector3 DiffuseColor { get; set; }
        public Vector3 SpecularColor { get; set; }
        public BasicDirectionalLight DirectionalLight0 { get; private set; }
        public BasicDirectionalLight DirectionalLight1 { get; private set; }
        public BasicDirectionalLight DirectionalLight2 { get; private set; }

        /// <summary>
        /// Only the enable flags are set here, while XNA's EnableDefaultLighting also sets the
        /// three lights' directions and colours, which this stub leaves at zero.
        /// </summary>
        public void EnableDefaultLighting()
        {
            LightingEnabled = true;
            DirectionalLight0.Enabled = true;
            DirectionalLight1.Enabled = true;
            DirectionalLight2.Enabled = true;
        }
    }

    public class ModelMesh
    {
        readonly List<Effect> effects = new List<Effect>();
        internal ModelMesh(string name, Effect effect) { Name = name; effects.Add(effect); }
        public string Name { get; private set; }
        public IList<Effect> Effects { get { return effects; } }
        /// <summary>
        /// Draw does nothing, so a model drawn through its meshes puts nothing on screen.
        /// </summary>
        public void Draw() { }
    }

    /// <summary>A model with one mesh drawn with a BasicEffect.</summary>
    public class Model
    {
        readonly List<ModelMesh> meshes = new List<ModelMesh>();
        /// <summary>
        /// Every model has exactly one mesh, named as given, with a fresh BasicEffect, whatever
        /// asset is loaded.
        /// </summary>
        internal Model(GraphicsDevice device, string name) { meshes.Add(new ModelMesh(name, new BasicEffect(device, null))); }
        public IList<ModelMesh> Meshes { get { return meshes; } }
    }
}
