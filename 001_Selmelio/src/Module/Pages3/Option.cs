namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// One choice of a selection list: the label shown and the id of the item chosen.
    /// </summary>
    public class Option
    {
        public string Label { get; set; }

        public int Id { get; set; }
    } // Option
}
