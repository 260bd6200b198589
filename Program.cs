using System;

namespace geo
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (GeoGame game = new GeoGame())
                try
                {
                    game.Run();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    Environment.ExitCode = 1;
                }
        }
    }
#endif
}
