namespace Solvono.DataObject.DTOs.SuperAdmin.Report
{
    /// <summary>
    /// Rider ranking row with order count, revenue, commission, rating and several percentages. Id
    /// and RiderId, and Name and RiderName, are separate fields that nothing here keeps in step, so
    /// the code that fills them decides which are set.
    /// </summary>
    public class Top5RiderCountDto
    {
        public decimal OrderPercentage { get; set; }
        public decimal RatingPercentage { get; set; }
        public decimal Rating { get; set; }
        public string Name { get; set; }
        public Guid Id { get; set; }
        public double Commission { get; set; }
        public int OrderCount { get; set; }
        public double Percentage { get; set; }
        public double Revenue { get; set; }
        public Guid RiderId { get; set; }
        public string RiderName { get; set; }
    }
}
