/*
 * Limits request handling time by replacing the request's abort token with one that fires on a
 * timer. The resulting cancellation is turned into a 504 plain-text response.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System.Net;

namespace Solvono.Presentation.Middlewares
{
    public class RequestTimeoutMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly TimeSpan _requestTimeout;

        public RequestTimeoutMiddleware(RequestDelegate next, TimeSpan requestTimeout)
        {
            _next = next;
            _requestTimeout = requestTimeout;
        }

        public async Task Invoke(HttpContext context)
        {
            // The timer starts here, so the limit counts from when this middleware runs.
            var cancellationTokenSource = new CancellationTokenSource(_requestTimeout);
            context.RequestAborted = cancellationTokenSource.Token;

            try
            {
                await _next(context);
            }
            catch (OperationCanceledException)
            {
                // Any OperationCanceledException that reaches this point is reported as a timeout,
                // including ones not raised by this token.
                context.Response.StatusCode = (int)HttpStatusCode.GatewayTimeout;
                await context.Response.WriteAsync("Request timed out.");
            }
        }
    }

    public static class RequestTimeoutMiddlewareExtensions
    {
        public static IApplicationBuilder UseRequestTimeout(this IApplicationBuilder builder, TimeSpan timeout)
        {
            // UseMiddleware passes the timeout as the constructor argument after RequestDelegate;
            // only middleware registered after this call is covered.
            return builder.UseMiddleware<RequestTimeoutMiddleware>(timeout);
        }
    }
}
