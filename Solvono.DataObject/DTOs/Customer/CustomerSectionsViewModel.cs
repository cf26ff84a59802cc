/*
 * One chosen section and its selected option, both as text.
 */
namespace Solvono.DataObject.DTOs.Customer
{
    public class CustomerSectionsViewModel
    {
        public string Section { get; set; }
        public string SectionOption { get; set; }
    }
}
