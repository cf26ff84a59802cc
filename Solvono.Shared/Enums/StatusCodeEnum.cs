/*
 * Names five HTTP status codes, each member valued as its numeric code.
 */
namespace Solvono.Shared.Enums
{
    public enum StatusCodeEnum
    {
        OK = 200,
        Unauthorized = 401,
        Not_Found = 404,
        RequestTimeout = 408,
        InternalServerError = 500
    }
}
