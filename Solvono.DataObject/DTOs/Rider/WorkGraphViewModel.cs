/*
 * One graph point: a date held as text and its total minutes.
 */
namespace Solvono.DataObject.DTOs.Rider
{
    public class WorkGraphViewModel
    {
        public string Date { get; set; }
        public double TotalMinutes { get; set; }
    }
}
