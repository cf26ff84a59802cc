/*
 * Pairs an Id with a device token and the Send_Push flag.
 */
namespace Solvono.DataObject.DTOs.Rider
{
    public class NearRidersViewModel
    {
        public string DeviceToken { get; set; }
        public Guid Id { get; set; }
        public bool Send_Push { get; set; }
    }
}
