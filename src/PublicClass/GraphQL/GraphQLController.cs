/*
 * Runs GraphQL requests as middleware for paths under /g/api. A GET takes its query text from the
 * "query" query-string parameter; any other method reads the whole request body as the query text.
 * A non-empty query runs against a new QuerySchema whose root Query is built from the injected
 * IRepository, and the result is written as JSON. An empty query, or any other path, passes to the
 * next middleware.
 */
using GraphQL;
using GraphQL.NewtonsoftJson;
using GraphQL.Types;
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace MySystem.PublicClass.GraphQL
{
    public class BaseClass
    {
        public BaseClass()
        {
        }
        //验证token
        public bool CheckToken(HttpContext httpContext, string device, string token)
        {
            // Only device "1" is checked: it passes when the token equals the "Token" cookie, and
            // any other device or a mismatch returns false.
            if (device == "1")
            {
                if (token == Library.function.GetCookie(httpContext, "Token"))
                {
                    return true;
                }
            }
            return false;
        }
    }
    public class GraphQLMiddleware : BaseClass
    {
        private readonly RequestDelegate _next;
        private readonly IRepository _repository;

        public GraphQLMiddleware(
          RequestDelegate next,
          IRepository repository
          )
        {
            _next = next;
            _repository = repository;
        }

        public async Task Invoke(
          HttpContext httpContext
          )
        {
            if (httpContext.Request.Path.StartsWithSegments("/g/api"))
            {
                if (httpContext.Request.Method == "GET")
                {
                    var query = httpContext.Request.Query["query"];
                    if (!string.IsNullOrWhiteSpace(query))
                    {
                        // A schema is built and disposed for each request; QuerySchema skips
                        // validation while Query has no fields.
                        var schema = new QuerySchema { Query = new Query(_repository) };
                        var executionResult = await new DocumentExecuter().ExecuteAsync(options =>
                        {
                            options.Schema = schema;
                            options.Query = query;
                        });
                        schema.Dispose();
                        await WriteResultAsync(httpContext, executionResult);
                    }
                    else
                    {
                        await _next(httpContext);
                    }
                }
                else
                {
                    // The body is used whole as the query text, not read as a JSON envelope with a
                    // query property.
                    var stream = new StreamReader(httpContext.Request.Body);
                    var body = await stream.ReadToEndAsync();
                    var query = body;
                    if (!string.IsNullOrWhiteSpace(query))
                    {
                        var schema = new QuerySchema { Query = new Query(_repository) };
                        var executionResult = await new DocumentExecuter().ExecuteAsync(options =>
                        {
                            options.Schema = schema;
                            options.Query = query;
                        });
                        schema.Dispose();
                        stream.Dispose();
                        await WriteResultAsync(httpContext, executionResult);
                    }
                    else
                    {
                        stream.Dispose();
                        await _next(httpContext);
                    }
                }
            }
            else
            {
                await _next(httpContext);
            }
        }

        private async Task WriteResultAsync(HttpContext httpContext, ExecutionResult executionResult)
        {
            // The true argument asks for indented JSON output.
            var jsonWriter = new GraphQLSerializer(true);
            var resultString = jsonWriter.Serialize(executionResult);
            // The status is 200 even when execution produced errors; those errors are carried
            // inside the serialised JSON.
            httpContext.Response.StatusCode = 200;
            httpContext.Response.ContentType = "application/json";
            await httpContext.Response.WriteAsync(resultString);
        }
    }
}
