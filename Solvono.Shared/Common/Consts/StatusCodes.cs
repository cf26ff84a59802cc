/*
 * Gives names to seven HTTP status codes as int constants; StatusCodes.NotFound, for example, is
 * 404. ASP.NET Core has a class with the same name, so files importing both namespaces must
 * qualify it.
 */
namespace Solvono.Shared.Common.Consts
{
    public static class StatusCodes
    {
        public const int OK = 200;
        public const int BadRequest = 400;
        public const int Unauthorized = 401;
        public const int NotFound = 404;
        public const int Timeout = 408;
        public const int Conflict = 409;
        public const int InternalServerError = 500;
    }
}
