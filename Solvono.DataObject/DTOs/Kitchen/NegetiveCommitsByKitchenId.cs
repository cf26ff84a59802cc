/*
 * One negative comment entry: date as DateOnly, complaint type, commenter name and comment text.
 */
namespace Solvono.DataObject.DTOs.Kitchen
{
    public class NegetiveCommitsByKitchenId
    {
        public DateOnly Date { get; set; }
        public string Comments { get; set; }
        public string ComplaintType { get; set; }
        public string Name { get; set; }
    }
}
