using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace geo
{
    public static partial class Utils
    {
        /// <summary>
        /// Saves and loads the game's data as XML files in its storage container. The storage
        /// device is asked of the player once (ChooseDevice); state follows that flow, and the
        /// game moves it on to SettingsLoadingStarted itself. Loads and saves may run on worker
        /// threads, one at a time.
        /// </summary>
        public class LoadSave
        {
            public enum State
            {
                DeviceRequested,
                DeviceNotChosen,
                DeviceChosen,
                SettingsLoadingStarted
            }

            /// <summary>
            /// Thrown by the loads and saves when no storage device was chosen or the chosen one
            /// is gone.
            /// </summary>
            public class DeviceNotAvailableException : Exception
            {
                public DeviceNotAvailableException()
                    : base("storage device not available")
                {
                }
            }

            private static string settingsFileName = "Settings.xml";

            /// <summary>
            /// Set here when the device selector returns, read and set by the game's Update.
            /// </summary>
            public volatile State state;

            private string gameName;
            private StorageDevice device;
            private object fileLock = new object();

            public LoadSave(string gameName)
            {
                this.gameName = gameName;
                state = State.DeviceNotChosen;
            }

            /// <summary>
            /// Shows the storage device selector to the player. The state is DeviceRequested while
            /// it is open, then DeviceChosen once a device is chosen, or DeviceNotChosen again when
            /// the player chose none.
            /// </summary>
            public void ChooseDevice(PlayerIndex player)
            {
                // Set before the call: the selector may answer at once, from inside it.
                state = State.DeviceRequested;
                Guide.BeginShowStorageDeviceSelector(player, DeviceSelected, null);
            }

            private void DeviceSelected(IAsyncResult result)
            {
                StorageDevice chosen = Guide.EndShowStorageDeviceSelector(result);
                lock (fileLock)
                {
                    device = chosen;
                }
                state = chosen != null ? State.DeviceChosen : State.DeviceNotChosen;
            }

            public void SaveSettings<T>(T data)
            {
                Save(data, settingsFileName);
            }

            public T LoadSettings<T>()
            {
                return Load<T>(settingsFileName);
            }

            /// <summary>
            /// Writes data as XML to the file of that name in the game's container, replacing it.
            /// </summary>
            public void Save<T>(T data, string fileName)
            {
                lock (fileLock)
                {
                    using (StorageContainer container = OpenContainer())
                    {
                        using (FileStream stream = File.Open(Path.Combine(container.Path, fileName), FileMode.Create))
                        {
                            new XmlSerializer(typeof(T)).Serialize(stream, data);
                        }
                    }
                }
            }

            /// <summary>
            /// Reads the file of that name in the game's container. Throws FileNotFoundException
            /// when it was never saved, and XmlException when it is not readable XML.
            /// </summary>
            public T Load<T>(string fileName)
            {
                lock (fileLock)
                {
                    using (StorageContainer container = OpenContainer())
                    {
                        using (FileStream stream = File.Open(Path.Combine(container.Path, fileName), FileMode.Open))
                        {
                            try
                            {
                                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                            }
                            catch (InvalidOperationException e)
                            {
                                // XmlSerializer wraps the parser's error.
                                if (e.InnerException is XmlException)
                                    throw (XmlException)e.InnerException;
                                throw;
                            }
                        }
                    }
                }
            }

            private StorageContainer OpenContainer()
            {
                if (device == null || !device.IsConnected)
                    throw new DeviceNotAvailableException();
                return device.OpenContainer(gameName);
            }
        }
    }
}
