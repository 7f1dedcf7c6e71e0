namespace Game
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (NewtonGame game = new NewtonGame())
            {
                game.Run();
            }
        }
    }
#endif
}
