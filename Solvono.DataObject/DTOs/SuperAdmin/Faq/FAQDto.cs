namespace Solvono.DataObject.DTOs.SuperAdmin.Faq
{
    /// <summary>
    /// One FAQ entry with its Id, question text and answer text.
    /// </summary>
    public class FAQDto
    {
        public Guid Id { get; set; }
        public string Question { get; set; }
        public string Answer { get; set; }
    }
}
