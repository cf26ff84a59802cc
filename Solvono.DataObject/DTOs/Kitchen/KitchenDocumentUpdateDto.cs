namespace Solvono.DataObject.DTOs.Kitchen
{
    public class KitchenDocumentUpdateDto
    {
        public string FoodHandlersPermit { get; set; }
        public string License { get; set; }
        public string New_Images { get; set; }
        public string PreviousImages { get; set; }
        public string SocialSecurityNumber { get; set; }
    }
}
