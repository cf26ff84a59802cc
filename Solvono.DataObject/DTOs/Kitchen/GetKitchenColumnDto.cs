namespace Solvono.DataObject.DTOs.Kitchen
{
    public class GetKitchenColumnDto
    {
        public string SolvonoNum { get; set; }
    }
}
