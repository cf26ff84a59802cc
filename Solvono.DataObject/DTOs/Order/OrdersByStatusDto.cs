namespace Solvono.DataObject.DTOs.Order
{
    public class OrdersByStatusDto
    {
        public string status { get; set; }
    }
}
