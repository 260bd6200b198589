// Stand-in for the XNA Framework 3.1 content, audio and storage (Microsoft.Xna.Framework.Content,
// .Audio, .Storage). XNA is not served and does not run here. Content answers every asset with a
// blank placeholder of the asked type (the missing art). A sound prints "[sound] <asset name>"
// when played. The one storage device keeps its containers under <home>/SavedGames/<title>/.
using System;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager : IDisposable
    {
        public ContentManager(IServiceProvider serviceProvider) : this(serviceProvider, "") { }

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory) { RootDirectory = rootDirectory; }

        public string RootDirectory { get; set; }

        public T Load<T>(string assetName)
        {
            object asset;
            if (typeof(T) == typeof(Texture2D))
                asset = new Texture2D(null, 64, 64) { Name = assetName };
            else if (typeof(T) == typeof(SpriteFont))
                asset = new SpriteFont();
            else if (typeof(T) == typeof(Model))
                asset = new Model(null, assetName);
            else if (typeof(T) == typeof(Effect))
                asset = new Effect(null);
            else if (typeof(T) == typeof(Audio.SoundEffect))
                asset = new Audio.SoundEffect(assetName);
            else
                throw new ContentLoadException("no placeholder for " + typeof(T).Name + " " + assetName);
            return (T)asset;
        }

        public void Unload() { }
        public void Dispose() { }
    }

    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    public class SoundEffect
    {
        internal SoundEffect(string name) { Name = name; }

        public string Name { get; private set; }

        public bool Play(float volume, float pitch, float pan)
        {
            Console.Out.WriteLine("[sound] " + Name);
            return true;
        }
    }
}

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        internal StorageDevice() { }

        public bool IsConnected { get { return true; } }

        public StorageContainer OpenContainer(string titleName)
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return new StorageContainer(Path.Combine(home, "SavedGames", titleName));
        }
    }

    public class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            Directory.CreateDirectory(path);
            Path = path;
        }

        /// <summary>The folder holding the program, where Content/ is copied.</summary>
        public static string TitleLocation
        {
            get { return AppContext.BaseDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar); }
        }

        public string Path { get; private set; }
        public bool IsDisposed { get; private set; }
        public void Dispose() { IsDisposed = true; }
    }
}
