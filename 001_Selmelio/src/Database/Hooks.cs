namespace Selmelio.Database
{
    /// <summary>
    /// Where the database layer logs; the website points it at its own log.
    /// </summary>
    public static class Hooks
    {
        public static Action<string> Logger { get; set; } = Console.WriteLine;
    } // Hooks
} // Selmelio.Database
