/*
 * Gives derived controllers the current user's ID, parsed from a claim on the authenticated
 * principal.
 */
using Microsoft.AspNetCore.Mvc;

namespace Solvono.Presentation.Controllers.Auth;


[Route("[controller]")]
[ApiController]
/// <summary>
///  Base controller for common properties and methods
/// </summary>
public class BaseController : ControllerBase
{
    protected Guid UserId
    {

        get
        {
            // This URI is the standard name-identifier claim type. FindFirst returns null when the
            // claim is absent, so this yields null.
            var userIdClaim = User.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")?.Value;
            if (!string.IsNullOrEmpty(userIdClaim) && Guid.TryParse(userIdClaim, out var userId))
            {
                return userId;
            }
            // Both a missing claim and a value that is not a GUID end up here.
            throw new Exception("Invalid or missing user ID in token");
        }
    }
}
