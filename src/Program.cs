namespace MonstersShootinMonsters
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// Главная точка входа в приложение.
        /// </summary>
        static void Main(string[] args)
        {
            using (Game1 game = new Game1())
            {
                game.Run();
            }
        }
    }
#endif
}
