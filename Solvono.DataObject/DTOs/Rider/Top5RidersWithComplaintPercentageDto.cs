namespace Solvono.DataObject.DTOs.Rider
{
    public class Top5RidersWithComplaintPercentageDto
    {
    }
}
