/*
 * Holds a rating enum value alongside two integer counts and a text rate.
 */
using Solvono.Shared.Enums;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class RatingCountViewModel
    {
        public int Count { get; set; }
        public string Rate { get; set; }
        public int RateCount { get; set; }
        public GlobalEnums.Rating Rating { get; set; }
    }
}
