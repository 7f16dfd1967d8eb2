namespace AvatarGrandPrix2
{
    /// <summary>
    /// Holds the single running game so other code can reach it through Program.game.
    /// </summary>
    static class Program
    {
        public static Game1 game;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Run blocks until the game exits.
            game = new Game1();
            game.Run();
        }
    }
}
