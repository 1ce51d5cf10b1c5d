/*
 * Middleware that wraps the rest of the request pipeline in a try/catch, so an unhandled exception
 * becomes a 500 response instead of propagating further out. An extension method registers it. Its
 * position in Startup decides which stages it covers.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ShareService.Services
{
    public class ExceptionHandlerMiddleware
    {
        private readonly RequestDelegate _next;

        public ExceptionHandlerMiddleware(RequestDelegate next)
        {
             _next = next;
        }

        /// <summary>
        /// Exceptions are written to the console and answered with status 500 and an empty body,
        /// unless the response has already started.
        /// </summary>
        public async Task InvokeAsync(HttpContext context)
        {
            try
            {
                await _next.Invoke(context);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
                // Once headers are sent the status can no longer change, so the exception is only
                // logged and the partial response stands.
                if (!context.Response.HasStarted)
                    context.Response.StatusCode = StatusCodes.Status500InternalServerError;
            }
        }
    }

    public static class ExceptionHandlerMiddlewareExtensions
    {
        public static IApplicationBuilder UseLocalExceptionHandler(this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<ExceptionHandlerMiddleware>();
        }
    }
}
