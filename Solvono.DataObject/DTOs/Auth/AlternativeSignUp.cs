namespace Solvono.DataObject.DTOs.Auth
{
    public class AlternativeSignUp
    {
        public int Type { get; set; }
    }
}
