namespace Solvono.DataObject.DTOs.SuperAdmin.Rider
{
    /// <summary>
    /// An accept or reject decision, with a Reason string alongside it.
    /// </summary>
    public class RiderRequestDto
    {
        public bool Accepted { get; set; }
        public string Reason { get; set; }
    }
}
