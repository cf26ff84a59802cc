/*
 * One FAQ entry for clients: its id, question and answer.
 */
namespace Solvono.DataObject.DTOs.Faq
{
    public class FaqsViewModel
    {
        public Guid Id { get; set; }
        public string Question { get; set; }
        public string Answer { get; set; }
    }
}
