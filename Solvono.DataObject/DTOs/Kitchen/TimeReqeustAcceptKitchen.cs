namespace Solvono.DataObject.DTOs.Kitchen
{
    public class TimeReqeustAcceptKitchen
    {
    }
}
