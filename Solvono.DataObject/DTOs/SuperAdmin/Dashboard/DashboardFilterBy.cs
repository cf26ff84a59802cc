namespace Solvono.DataObject.DTOs.SuperAdmin.Dashboard
{
    public class DashboardFilterBy
    {
    }
}
