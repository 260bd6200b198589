    
namespace geo
{
#if WINDOWS || XBOX
    static class Program
    {
        static void Main(string[] args)
        {
            using (GeoGame game = new GeoGame())
            {
                game.Run();
            }
        }
    }
#endif
}
