namespace Solvono.DataObject.DTOs.SuperAdmin.Rider
{
    /// <summary>
    /// A comment text with a Name and a DateOnly Date, so it has no time of day.
    /// </summary>
    public class RiderNegativeComments
    {
        public string Comments { get; set; }
        public DateOnly Date { get; set; }
        public string Name { get; set; }
    }
}
