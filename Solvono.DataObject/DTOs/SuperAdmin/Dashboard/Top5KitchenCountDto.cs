namespace Solvono.DataObject.DTOs.SuperAdmin.Dashboard
{
    public class Top5KitchenCountDto
    {
    }
}
