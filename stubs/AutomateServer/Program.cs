// Stand-in for the Automate REST server that the login window and the comparisons talk to. It
// answers only the calls that src/AutomateApi.cs makes, from the users, clients and computers in
// automate.json, and keeps the tokens it issues in memory until it stops.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
// Field names go out as written, as the program's AutomateAPI classes name them.
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

var data = JsonSerializer.Deserialize<AutomateData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "automate.json")))!;
var tokens = new ConcurrentDictionary<string, string>();

app.MapPost("/cwa/api/v1/apitoken", (AuthBody body) =>
{
    var user = data.Users.FirstOrDefault(u => u.Username == body.Username);
    if (user == null || user.Password != body.Password) return Results.Unauthorized();
    if (user.Locked) return Results.StatusCode(StatusCodes.Status423Locked);
    if (!string.IsNullOrEmpty(user.TwoFactorCode))
    {
        // The first step sends no passcode: the caller is asked for one and gets no token yet.
        if (string.IsNullOrEmpty(body.TwoFactorPasscode)) return Results.Ok(new { IsTwoFactorRequired = true });
        if (body.TwoFactorPasscode != user.TwoFactorCode) return Results.Unauthorized();
    }
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    tokens[token] = user.Username;
    return Results.Ok(new { AccessToken = token, TokenType = "Bearer", IsTwoFactorRequired = false });
});

app.MapGet("/cwa/api/v1/clients", (HttpRequest request) =>
    Authorized(request) ? Results.Ok(data.Clients) : Results.Unauthorized());

app.MapGet("/cwa/api/v1/computers/{id}/software", (HttpRequest request, string id, int? pageSize) =>
    ComputerList(request, id, c => c.Software.Take(pageSize ?? int.MaxValue)));

app.MapGet("/cwa/api/v1/computers/{id}/printers", (HttpRequest request, string id) =>
    ComputerList(request, id, c => c.Printers));

app.Run();

bool Authorized(HttpRequest request)
{
    var header = request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ") && tokens.ContainsKey(header["Bearer ".Length..]);
}

IResult ComputerList(HttpRequest request, string id, Func<Computer, IEnumerable<JsonElement>> list)
{
    if (!Authorized(request)) return Results.Unauthorized();
    return data.Computers.TryGetValue(id, out var computer) ? Results.Ok(list(computer)) : Results.NotFound();
}

record AuthBody(string? Username, string? Password, string? TwoFactorPasscode);
record User(string Username, string Password, string? TwoFactorCode, bool Locked);
record Computer(JsonElement[] Software, JsonElement[] Printers);
record AutomateData(User[] Users, JsonElement Clients, Dictionary<string, Computer> Computers);
