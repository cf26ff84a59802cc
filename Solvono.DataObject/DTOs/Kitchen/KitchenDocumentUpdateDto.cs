/*
 * Document update input with text fields, a list of newly uploaded files and an array of Ids for
 * images already stored.
 */
using Microsoft.AspNetCore.Http;

namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenDocumentUpdateDto
    {
        public string FoodHandlersPermit { get; set; }
        public string License { get; set; }
        public List<IFormFile> New_Images { get; set; }
        public Guid[] PreviousImages { get; set; }
        public string SocialSecurityNumber { get; set; }
    }
}
