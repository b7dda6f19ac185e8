// Stand-in for the outside HTTP services that the program calls by address, which cannot be had here:
// the WeChat Pay API (refunds, applyment queries), the acquirer ("LiS") fee API (FEE003, fee and
// deposit) and the Youdao translate API. The program's settings WeChatPayUrl, LiSReqUrl and TranslateUrl
// point here. It listens on loopback only, 127.0.0.1:5010 unless --urls says otherwise, and answers each
// call in that service's JSON shape, as a service that has taken no money would: refunds are refused and
// applyments are still under review. Only a test's own call sets another answer:
// POST /stand-in/next/{path} with a JSON body makes that body the next answer (status 200) for {path}.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5010");
var app = builder.Build();
var nextAnswers = new ConcurrentDictionary<string, ConcurrentQueue<string>>();
var json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

// The answer a test set for this path, if any, else the stand-in's own.
IResult Answer(HttpContext context, int status, object body)
{
    if (nextAnswers.TryGetValue(context.Request.Path.Value, out var queue) && queue.TryDequeue(out string set))
    {
        return Results.Text(set, "application/json", null, 200);
    }
    return Results.Json(body, json, null, status);
}

// The request body as JSON, or null when it is not JSON.
async Task<JsonNode> Body(HttpRequest request)
{
    try
    {
        return JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());
    }
    catch (JsonException)
    {
        return null;
    }
}

// The first of the named fields that is missing or empty in node, or null when all are there.
string Missing(JsonNode node, params string[] names)
{
    return names.FirstOrDefault(name => node?[name] == null || node[name].ToString() == "");
}

app.MapGet("/health", () => "ok");

app.MapPost("/stand-in/next/{**path}", async (string path, HttpRequest request) =>
{
    nextAnswers.GetOrAdd("/" + path, _ => new ConcurrentQueue<string>()).Enqueue(await new StreamReader(request.Body).ReadToEndAsync());
    return Results.NoContent();
});

// WeChat Pay: refund of a paid order, amounts in fen.
app.MapPost("/v3/refund/domestic/refunds", async (HttpContext context) =>
{
    JsonNode body = await Body(context.Request);
    string missing = Missing(body, "out_refund_no", "amount") ?? Missing(body?["amount"], "refund", "total", "currency");
    if (missing == null && Missing(body, "transaction_id") != null && Missing(body, "out_trade_no") != null)
    {
        missing = "transaction_id";
    }
    if (missing != null)
    {
        return Results.Json(new { code = "PARAM_ERROR", message = "missing field: " + missing }, json, null, 400);
    }
    return Answer(context, 403, new { code = "INVALID_REQUEST", message = "stand-in: the order was never paid here, so nothing is refunded" });
});

// WeChat Pay: state of a sub-merchant applyment by its business code.
app.MapGet("/v3/applyment4sub/applyment/business_code/{code}", (string code, HttpContext context) =>
    Answer(context, 200, new { business_code = code, applyment_id = 0, applyment_state = "APPLYMENT_STATE_AUDITING", applyment_state_msg = "stand-in: under review" }));

// Acquirer fee API: sets a terminal's fee (feeCalcType M5) or deposit (N1), RSA-signed.
app.MapPost("/lis/FEE003", async (HttpContext context) =>
{
    JsonNode body = await Body(context.Request);
    string missing = Missing(body, "agentId", "deviceSn", "feeList", "signMethod", "signData");
    JsonArray fees = missing == null ? body["feeList"] as JsonArray : null;
    if (missing == null && (fees == null || fees.Count == 0))
    {
        missing = "feeList";
    }
    missing ??= fees.Select(fee => Missing(fee, "feeCalcType", "fixed", "rate")).FirstOrDefault(name => name != null);
    if (missing != null)
    {
        return Results.Json(new { code = "01", msg = "missing field: " + missing }, json);
    }
    return Answer(context, 200, new { code = "00", msg = "success", data = new { agentId = body["agentId"].ToString(), deviceSn = body["deviceSn"].ToString() } });
});

// Translate: the text comes back as its own "translation".
app.MapGet("/translate", (HttpContext context) =>
{
    string text = context.Request.Query["i"].ToString();
    return Answer(context, 200, new { type = "ZH_CN2EN", errorCode = 0, translateResult = new[] { new[] { new { src = text, tgt = text } } } });
});

app.Run();
