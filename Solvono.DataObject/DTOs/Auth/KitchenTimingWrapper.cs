/*
 * Wraps a list of KitchenTimingDto items in one Timings property.
 */
using Solvono.DataObject.DTOs.Kitchen;

namespace Solvono.DataObject.DTOs.Auth
{
    public class KitchenTimingWrapper
    {
        public List<KitchenTimingDto> Timings { get; set; }
    }
}
