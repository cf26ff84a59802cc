/*
 * Counts ratings at each level from one to five, with one integer per level.
 */
namespace Solvono.DataObject.DTOs.Response
{
    public class RatingsDto
    {
        public int TotalFive { get; set; }
        public int TotalFour { get; set; }
        public int TotalOnes { get; set; }
        public int TotalThree { get; set; }
        public int TotalTwo { get; set; }
    }
}
