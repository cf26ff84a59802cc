namespace Solvono.DataObject.DTOs.SuperAdmin.Dashboard
{
    /// <summary>
    /// Integer counts of new visitors and returning visitors.
    /// </summary>
    public class VisitorCountKPIsDto
    {
        public int NewVisitors { get; set; }
        public int ReturningVisitors { get; set; }
    }
}
