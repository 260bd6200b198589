using System;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace geo
{
    public static partial class Utils
    {
        /// <summary>
        /// Frame recorder. While a recording runs, Draw keeps the frame, and the frames are
        /// written out when it stops, IsWritingToDisk being true meanwhile. Nothing starts a
        /// recording (CallBacks.RecordStartStop is empty and the RECORD action maps to no button),
        /// so Draw keeps nothing and nothing is ever being written.
        /// </summary>
        public class Record
        {
            public Record(GraphicsDevice device, string gameName, int width, int height)
            {
            }

            public bool IsWritingToDisk
            {
                get { return false; }
            }

            public void Draw()
            {
            }
        }

        /// <summary>
        /// Saves the last drawn frame as a PNG file in a folder named after the game in the
        /// user's documents.
        /// </summary>
        public class Screenshot
        {
            public Screenshot(GraphicsDevice device, string gameName)
            {
                PresentationParameters pp = device.PresentationParameters;
                ResolveTexture2D frame = new ResolveTexture2D(device, pp.BackBufferWidth, pp.BackBufferHeight, 1, pp.BackBufferFormat);
                device.ResolveBackBuffer(frame);

                string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify);
                string folder = Path.Combine(documents, gameName);
                Directory.CreateDirectory(folder);
                frame.Save(Path.Combine(folder, "screenshot " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".png"), ImageFileFormat.Png);
                frame.Dispose();
            }
        }
    }
}
