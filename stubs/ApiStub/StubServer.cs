// A stand-in for the remote lookup service. It answers the account and search requests of
// MainController from data.json beside it, and listens on loopback only.
using System.Text.Json;
using ApiApp.Model.Enums;
using ApiApp.Model.Implementation.Requests;
using ApiApp.Model.Implementation.Responses;
using Microsoft.AspNetCore.Mvc;

namespace ApiStub
{
    public class StubData
    {
        public Dictionary<string, int> Keys { get; set; }
        public Dictionary<string, Dictionary<string, StubEntry>> Countries { get; set; }
    }

    public class StubEntry
    {
        public List<ResponseItem> Records { get; set; }
        public List<Source> Sources { get; set; }
    }

    public static class StubServer
    {
        public static WebApplication Create(string[] args)
        {
            var data = JsonSerializer.Deserialize<StubData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")), JsonSerializerOptions.Web);
            var app = WebApplication.CreateBuilder(args).Build();
            var unknownKey = Results.Json(new { error = "Unknown API key" }, statusCode: 401);

            app.MapGet("/api/account", ([FromHeader(Name = "X-Api-Key")] string key) =>
                key != null && data.Keys.TryGetValue(key, out var limit) ? Results.Json(new UserInfoResp { ApiQueryLimit = limit }) : unknownKey);

            app.MapPost("/api/search", ([FromHeader(Name = "X-Api-Key")] string key, FindReq req) =>
            {
                if (key == null || !data.Keys.ContainsKey(key))
                {
                    return unknownKey;
                }
                data.Countries.TryGetValue(req.CountryType ?? "", out var country);
                bool IsValid(string id) => !string.IsNullOrEmpty(id) && !id.Any(char.IsWhiteSpace);
                var valid = req.Requests.Where(IsValid).ToList();
                var notValid = req.Requests.Where(o => !IsValid(o)).ToList();
                StubEntry Find(string id) => country != null && country.TryGetValue(id, out var entry) ? entry : new StubEntry();

                if (req.FindType == nameof(FindType.Sources))
                {
                    return Results.Json(new FindSourceResp
                    {
                        Responses = valid.Select(o => new FindSourceQueryResp { Query = o, Responses = Find(o).Sources }).ToList(),
                        NotValidRequests = notValid
                    });
                }
                return Results.Json(new FindResp
                {
                    Responses = valid.Select(o => new FindQueryResp { Query = o, Responses = Find(o).Records }).ToList(),
                    NotValidRequests = notValid
                });
            });
            return app;
        }
    }
}
