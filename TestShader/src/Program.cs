namespace TestShader
{
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Using disposes the game and its graphics resources once Run returns after Exit.
            using (var game = new Game1())
                game.Run();
        }
    }
}
