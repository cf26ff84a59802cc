namespace Solvono.DataObject.DTOs.Geofence
{
    public class AllGeofencesViewModel
    {
    }
}
