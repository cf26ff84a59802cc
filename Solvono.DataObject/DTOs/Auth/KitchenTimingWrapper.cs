namespace Solvono.DataObject.DTOs.Auth
{
    public class KitchenTimingWrapper
    {
        public string Timings { get; set; }
    }
}
