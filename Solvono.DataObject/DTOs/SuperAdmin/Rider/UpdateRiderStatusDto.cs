namespace Solvono.DataObject.DTOs.SuperAdmin.Rider
{
    public class UpdateRiderStatusDto
    {
    }
}
