/*
 * Holds an IdToken string paired with an integer Type.
 */
namespace Solvono.DataObject.DTOs.Auth
{
    public class AlternativeSignUp
    {
        public string IdToken { get; set; }
        public int Type { get; set; }
    }
}
