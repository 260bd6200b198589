// Stand-in for the XNA Framework 3.1 game loop (Microsoft.Xna.Framework.Game and its
// components). XNA is not served and does not run here. Run() creates the device, calls
// Initialize, then Update and Draw at the fixed time step in real time, reading one pad line a
// frame; after each frame whose drawn texts changed, it prints them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        public GameTime() { }

        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalRealTime = totalRealTime;
            ElapsedRealTime = elapsedRealTime;
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalRealTime { get; internal set; }
        public TimeSpan ElapsedRealTime { get; internal set; }
        public TimeSpan TotalGameTime { get; internal set; }
        public TimeSpan ElapsedGameTime { get; internal set; }
    }

    public interface IGameComponent
    {
        void Initialize();
    }

    public class GameComponent : IGameComponent, IDisposable
    {
        public GameComponent(Game game) { Game = game; Enabled = true; }
        public Game Game { get; private set; }
        public bool Enabled { get; set; }
        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }
        public void Dispose() { }
    }

    public class DrawableGameComponent : GameComponent
    {
        bool initialized;

        public DrawableGameComponent(Game game) : base(game) { Visible = true; }
        public bool Visible { get; set; }
        public GraphicsDevice GraphicsDevice { get { return Game.GraphicsDevice; } }

        public override void Initialize()
        {
            if (!initialized)
            {
                initialized = true;
                LoadContent();
            }
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        public virtual void Draw(GameTime gameTime) { }
    }

    /// <summary>Components added once the game is initialized are initialized at once, as in XNA.</summary>
    public class GameComponentCollection
    {
        readonly List<IGameComponent> items = new List<IGameComponent>();
        readonly Game game;

        internal GameComponentCollection(Game game) { this.game = game; }

        public void Add(IGameComponent item)
        {
            lock (items)
                items.Add(item);
            if (game.initialized)
                item.Initialize();
        }

        internal IGameComponent[] Snapshot()
        {
            lock (items)
                return items.ToArray();
        }
    }

    public class GameServiceContainer : IServiceProvider
    {
        /// <summary>
        /// GetService always gives null here, since this container has no way to register a
        /// service, whereas XNA's container returns whatever was added for the type.
        /// </summary>
        public object GetService(Type serviceType) { return null; }
    }

    public class GraphicsDeviceManager
    {
        readonly Game game;

        public GraphicsDeviceManager(Game game)
        {
            this.game = game;
            game.graphicsDeviceManager = this;
        }

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public bool PreferMultiSampling { get; set; }
        public GraphicsDevice GraphicsDevice { get; private set; }

        internal void CreateDevice()
        {
            DisplayMode mode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
            // A back-buffer size left at zero falls back to the fixed display mode here, while
            // XNA's manager starts at 800 by 600 instead.
            GraphicsDevice = new GraphicsDevice(PreferredBackBufferWidth > 0 ? PreferredBackBufferWidth : mode.Width,
                PreferredBackBufferHeight > 0 ? PreferredBackBufferHeight : mode.Height);
        }
    }

    public class Game : IDisposable
    {
        internal GraphicsDeviceManager graphicsDeviceManager;
        internal bool initialized;
        bool exitRequested;
        readonly GameComponentCollection components;
        readonly GameServiceContainer services = new GameServiceContainer();
        string lastPrinted;

        public Game()
        {
            components = new GameComponentCollection(this);
            Content = new ContentManager(services);
            TargetElapsedTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
            // IsActive stays true for the whole run, unlike XNA, where it follows whether the game
            // window has focus.
            IsActive = true;
        }

        public GameComponentCollection Components { get { return components; } }
        public GameServiceContainer Services { get { return services; } }
        public ContentManager Content { get; set; }
        public GraphicsDevice GraphicsDevice { get { return graphicsDeviceManager == null ? null : graphicsDeviceManager.GraphicsDevice; } }
        public TimeSpan TargetElapsedTime { get; set; }
        public bool IsActive { get; private set; }

        public void Run()
        {
            graphicsDeviceManager.CreateDevice();
            Initialize();
            initialized = true;

            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan totalGame = TimeSpan.Zero, lastReal = TimeSpan.Zero;
            long frame = 0;
            while (!exitRequested && GamePad.NextFrame())
            {
                TimeSpan real = clock.Elapsed;
                GameTime gameTime = new GameTime(real, real - lastReal, totalGame, TargetElapsedTime);
                lastReal = real;
                // Exactly one Update runs per Draw and ElapsedGameTime is always
                // TargetElapsedTime, so a late frame is never caught up with extra updates as
                // XNA's fixed time step does.
                Update(gameTime);
                Draw(gameTime);
                PrintFrame(++frame);
                totalGame += TargetElapsedTime;

                TimeSpan wait = TimeSpan.FromTicks(TargetElapsedTime.Ticks * frame) - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
            }
        }

        void PrintFrame(long frame)
        {
            string texts = string.Join(Environment.NewLine, SpriteBatch.TakeFrameTexts().Select(t => Describe(t.Key, t.Value)));
            if (texts != lastPrinted)
            {
                lastPrinted = texts;
                Console.Out.WriteLine("--- frame " + frame + (texts.Length > 0 ? Environment.NewLine + texts : ""));
                Console.Out.Flush();
            }
        }

        static string Describe(string text, Color color)
        {
            string line = text.Replace("\r", "").Replace("\n", " | ");
            if (color.R != 255 || color.G != 255 || color.B != 255)
                line += "  [" + color.R + "," + color.G + "," + color.B + "]";
            return line;
        }

        public void Exit() { exitRequested = true; }

        protected virtual void Initialize()
        {
            foreach (IGameComponent component in components.Snapshot())
                component.Initialize();
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }

        protected virtual void Update(GameTime gameTime)
        {
            // Components are updated and drawn in the order they were added, with no sorting as
            // XNA does by update and draw order.
            foreach (IGameComponent component in components.Snapshot())
            {
                GameComponent updatable = component as GameComponent;
                if (updatable != null && updatable.Enabled)
                    updatable.Update(gameTime);
            }
        }

        protected virtual void Draw(GameTime gameTime)
        {
            foreach (IGameComponent component in components.Snapshot())
            {
                DrawableGameComponent drawable = component as DrawableGameComponent;
                if (drawable != null && drawable.Visible)
                    drawable.Draw(gameTime);
            }
        }

        public void Dispose()
        {
            UnloadContent();
        }
    }
}
