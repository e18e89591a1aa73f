// Stand-in for the panel's server, which commands bots on game accounts and is not rebuilt here.
// It serves the client, signs in the users of a JSON data file (setting "UsersFile") with tokens
// signed by the setting "TokenKey", and answers the client's socket packets from that data,
// keeping what changes in memory while it runs.
using System.Net.WebSockets;
using System.Text;
using Client.Packets.Read;
using KryptonWeb.Client.Packets.Read;
using KryptonWeb.Client.Packets.Write;
using KryptonWeb.Shared.Models;
using KryptonWeb.Shared.Models.Darkorbit;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Packets;

var builder = WebApplication.CreateBuilder(args);
// The client's files are static web assets of the referenced project, served in any environment.
builder.WebHost.UseStaticWebAssets();
var app = builder.Build();

var users = JsonConvert.DeserializeObject<List<User>>(File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, app.Configuration["UsersFile"]!)))!;
var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(app.Configuration["TokenKey"]!));
var tokens = new JsonWebTokenHandler();

string CreateToken(User user) => tokens.CreateToken(new SecurityTokenDescriptor
{
    Claims = new Dictionary<string, object> { ["name"] = user.Name, ["AcceptedTos"] = user.AcceptedTos },
    SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256)
});

// The user of a valid token, or null and the reason.
async Task<(User? User, string Reason)> Authenticate(string? token)
{
    if (string.IsNullOrEmpty(token))
    {
        return (null, "No token");
    }

    var result = await tokens.ValidateTokenAsync(token, new TokenValidationParameters
    {
        IssuerSigningKey = key,
        ValidateIssuer = false,
        ValidateAudience = false
    });

    var user = result.IsValid ? users.FirstOrDefault(u => u.Name == result.Claims["name"] as string) : null;
    return (user, user is not null ? "" : result.Exception?.Message ?? "Unknown user");
}

app.UseBlazorFrameworkFiles();
app.UseStaticFiles();
app.UseWebSockets();

app.MapPost("api/auth/Login", (LoginRequest request) =>
{
    if (string.IsNullOrEmpty(request.Username) || string.IsNullOrEmpty(request.Password))
    {
        return Results.Text("User name and password are required", statusCode: 401);
    }

    var user = users.FirstOrDefault(u => u.Name == request.Username && u.Password == request.Password);
    return user is null ? Results.Text("Wrong user name or password", statusCode: 401) : Results.Text(CreateToken(user));
});

app.MapPost("api/auth/AcceptTos", async (HttpRequest http, AcceptTosRequest request) =>
{
    var (user, reason) = await Authenticate(http.Headers.Authorization.ToString().Replace("Bearer ", ""));

    if (user is null)
    {
        return Results.Text(reason, statusCode: 401);
    }

    if (!request.Accept)
    {
        return Results.Text("The Terms of Service must be accepted", statusCode: 400);
    }

    user.AcceptedTos = true;
    return Results.Text(CreateToken(user));
});

// The packet socket: the token comes in the query string and is answered with LoginResponse.
// After a refused sign-in, requests go unanswered until the client closes.
app.Map("/ws", async (HttpContext context) =>
{
    using var socket = await context.WebSockets.AcceptWebSocketAsync();
    var (user, reason) = await Authenticate(context.Request.Query["token"]);

    var buffer = new byte[8192];
    var answer = Packet(LoginResponse.ID, b =>
    {
        b.WriteBoolean(user is not null);
        b.WriteUTF(reason);
    });

    try
    {
        while (true)
        {
            if (answer is not null)
            {
                await socket.SendAsync(answer, WebSocketMessageType.Binary, true, CancellationToken.None);
            }

            var result = await socket.ReceiveAsync(buffer, CancellationToken.None);

            if (result.MessageType == WebSocketMessageType.Close)
            {
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                return;
            }

            answer = user is null ? null : Answer(user, new ByteParser(buffer[..result.Count], result.Count));
        }
    }
    catch (WebSocketException)
    {
        // The client went away without closing.
    }
});

app.MapFallbackToFile("index.html");

app.Run();

byte[] Packet(short id, Action<ByteArray> write)
{
    var b = new ByteArray();
    b.WriteShort(id);
    write(b);
    return b.ToByteArray();
}

byte[] Action(bool success, string message) => Packet(ActionResponse.ID, b =>
{
    b.WriteBoolean(success);
    b.WriteUTF(message);
});

byte[] Answer(User user, ByteParser request)
{
    DarkorbitUser? Find(string username) => user.Accounts.FirstOrDefault(a => a.UserData.Username == username);

    switch (request.ID)
    {
        case RequestAccountsStatus.ID:
            return Packet(DarkorbitAccountResponse.ID, b =>
            {
                b.WriteBoolean(user.IsBotOnline);
                b.WriteShort((short)user.Accounts.Count);
                user.Accounts.ForEach(a => b.WriteUTFLong(JsonConvert.SerializeObject(a)));
            });

        case RequestAccountsName.ID:
            // The accounts that run: started or paused.
            var running = user.Accounts.Where(a => a.State != nameof(BotStatusResponse.Status.Stopped)).ToList();
            return Packet(ResponseAccountsNames.ID, b =>
            {
                b.WriteShort((short)running.Count);
                running.ForEach(a => b.WriteUTF(a.UserData.Username));
            });

        case RequestAccountStatus.ID:
            var account = Find(request.ReadUTF());
            return account is null
                ? Action(false, "Account not found")
                : Packet(AccountMinimapResponse.ID, b => b.WriteUTFLong(JsonConvert.SerializeObject(account)));

        case StartBotSessionRequest.ID:
            // Starting a running bot or stopping a stopped one fails; a stopped bot stops its
            // accounts.
            var start = request.ReadBoolean();
            var changed = user.IsBotOnline != start;
            if (changed)
            {
                user.IsBotOnline = start;
            }
            if (changed && !start)
            {
                user.Accounts.ForEach(a => a.State = nameof(BotStatusResponse.Status.Stopped));
            }
            return Packet(StartBotSessionResponse.ID, b =>
            {
                b.WriteBoolean(changed);
                b.WriteBoolean(start);
            });

        case BotStatusRequest.ID:
            var target = Find(request.ReadUTF());
            var state = (BotStatusResponse.Status)request.ReadByte();
            if (target is null)
            {
                return Action(false, "Account not found");
            }

            // Accounts run only while the bot is online.
            var done = user.IsBotOnline || state == BotStatusResponse.Status.Stopped;
            if (done)
            {
                target.State = state.ToString();
            }
            return Packet(BotStatusResponse.ID, b =>
            {
                b.WriteBoolean(done);
                b.WriteByte((byte)state);
            });
    }

    return Action(false, "Unknown request");
}

class User
{
    public string Name { get; set; } = "";
    public string Password { get; set; } = "";
    public bool AcceptedTos { get; set; }
    public bool IsBotOnline { get; set; }
    public List<DarkorbitUser> Accounts { get; set; } = new List<DarkorbitUser>();
}

public partial class Program;
