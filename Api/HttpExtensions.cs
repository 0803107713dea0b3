/*
 * Turns query strings into listing parameters, reads the caller's id from the token, and turns
 * service results and service exceptions into HTTP status codes. The route handlers call
 * ToQueryParameters, UserId, Created, OkOrNotFound and ToResult directly. UseExceptionStatusCodes
 * is middleware, so it only covers components added after it in the pipeline.
 */
using System.Data;
using System.Security.Claims;
using MembershipPortal.Domain.Common.Models;
using Microsoft.AspNetCore.Identity;

namespace MembershipPortal.Api;

public static class HttpExtensions
{
    /// <summary>
    /// page and pageSize page the listing, columns names the export columns, and every other key
    /// is a filter.
    /// </summary>
    public static QueryParameters ToQueryParameters(this HttpRequest request)
    {
        var parameters = new QueryParameters();
        // Each distinct key is seen once. A repeated key arrives as one StringValues whose
        // ToString joins the values with commas, so a repeated filter reaches the service as one
        // comma-joined string.
        foreach (var (key, value) in request.Query)
        {
            // Example: ?page=2&pageSize=25&columns=Name, Email&status=Active gives Page 2,
            // PageSize 25, ExportColumns [Name, Email] (trimmed) and Filters {status: Active}.
            if (key.Equals("page", StringComparison.OrdinalIgnoreCase))
                parameters.Page = int.Parse(value.ToString());
            else if (key.Equals("pageSize", StringComparison.OrdinalIgnoreCase))
                parameters.PageSize = int.Parse(value.ToString());
            else if (key.Equals("columns", StringComparison.OrdinalIgnoreCase))
                parameters.ExportColumns = [.. value.ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)];
            else
                parameters.Filters[key] = value.ToString();
        }

        return parameters;
    }

    /// <summary>
    /// Guid.Parse throws when the NameIdentifier claim is missing or is not a GUID. Every caller in
    /// Program sits behind RequireAuthorization.
    /// </summary>
    public static Guid UserId(this ClaimsPrincipal user) => Guid.Parse(user.FindFirstValue(ClaimTypes.NameIdentifier)!);

    public static async Task<IResult> Created<T>(string route, Task<T> create, Func<T, object> id)
    {
        // The service task is awaited here so the Location header can use the created object's id.
        // For example, route /api/organizations and id 7 give /api/organizations/7.
        var created = await create;
        return Results.Created($"{route}/{id(created)}", created);
    }

    /// <summary>
    /// A null service result becomes 404; any other value becomes 200 with that value as the body.
    /// </summary>
    public static IResult OkOrNotFound(object? value) => value is null ? Results.NotFound() : Results.Ok(value);

    /// <summary>
    /// A failed Identity result becomes 400 with the list of error descriptions as the body.
    /// </summary>
    public static IResult ToResult(this IdentityResult result) =>
        result.Succeeded ? Results.Ok() : Results.BadRequest(result.Errors.Select(e => e.Description));

    /// <summary>
    /// The services' exceptions as status codes, with the message as the body.
    /// </summary>
    public static IApplicationBuilder UseExceptionStatusCodes(this IApplicationBuilder app) => app.Use(async (context, next) =>
    {
        // Exceptions outside the four filtered types propagate past this middleware unchanged.
        try
        {
            await next(context);
        }
        catch (Exception ex) when (ex is ArgumentException or KeyNotFoundException or InvalidOperationException or DBConcurrencyException)
        {
            // ArgumentException and KeyNotFoundException both fall to the default arm and give
            // 404. InvalidOperationException gives 400 and DBConcurrencyException gives 409.
            context.Response.StatusCode = ex switch
            {
                InvalidOperationException => StatusCodes.Status400BadRequest,
                DBConcurrencyException => StatusCodes.Status409Conflict,
                _ => StatusCodes.Status404NotFound
            };
            // The body is a JSON object with a single message property.
            await context.Response.WriteAsJsonAsync(new { message = ex.Message });
        }
    });
}
