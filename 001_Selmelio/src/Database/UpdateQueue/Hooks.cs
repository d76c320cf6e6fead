namespace Selmelio.Database.UpdateQueue
{
    /// <summary>
    /// Whether the subscribers of a table (DatabaseTable.Subscribe) hear of the rows inserted and
    /// deleted. On by default; off, writes go to the database without telling anyone.
    /// </summary>
    public static class Hooks
    {
        public static bool IsEnabled { get; set; } = true;
    } // Hooks
} // Selmelio.Database.UpdateQueue
