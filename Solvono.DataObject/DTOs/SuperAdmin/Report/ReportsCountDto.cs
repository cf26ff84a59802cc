namespace Solvono.DataObject.DTOs.SuperAdmin.Report
{
    /// <summary>
    /// A labelled Count with a second value held in PreCount.
    /// </summary>
    public class ReportsCountDto
    {
        public int Count { get; set; }
        public string Label { get; set; }
        public int PreCount { get; set; }
    }
}
