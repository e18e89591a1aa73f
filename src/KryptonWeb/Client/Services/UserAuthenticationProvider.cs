using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Components.Authorization;
using Newtonsoft.Json;
using Solutaris.InfoWARE.ProtectedBrowserStorage.Services;

namespace KryptonWeb.Client.Services;

/// <summary>
/// Keeps the server's token (a JWT) in session storage, so a reload keeps the user signed in. The
/// claims are read from the token's payload; its signature is checked by the server alone.
/// </summary>
public class UserAuthenticationProvider : AuthenticationStateProvider
{
    private const string TokenKey = "token";

    private readonly IIWSessionStorageService _storageService;
    private readonly HttpClient _httpClient;
    private readonly WebSocketService _webSocketService;

    private string? _token;

    /// <summary>
    /// The token's AcceptedTos claim; null while no token is held.
    /// </summary>
    public bool? AcceptedTos { get; private set; }

    public UserAuthenticationProvider(IIWSessionStorageService storageService, HttpClient httpClient, WebSocketService webSocketService)
    {
        _storageService = storageService;
        _httpClient = httpClient;
        _webSocketService = webSocketService;
    }

    public override async Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        _token = await _storageService.GetItemAsync<string>(TokenKey);

        if (string.IsNullOrEmpty(_token))
        {
            AcceptedTos = null;
            return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()));
        }

        var claims = ReadClaims(_token);
        AcceptedTos = bool.TryParse(claims.FirstOrDefault(c => c.Type == "AcceptedTos")?.Value, out var accepted) && accepted;

        // Does nothing while the socket is open or opening.
        _ = _webSocketService.ConnectAsync(_token);

        return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(claims, "jwt", "name", "role")));
    }

    public async Task UpdateToken(string token)
    {
        await _storageService.SetItemAsync(TokenKey, token);

        var state = GetAuthenticationStateAsync();
        NotifyAuthenticationStateChanged(state);
        await state;
    }

    public HttpClient GetHttpClient()
    {
        _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _token);
        return _httpClient;
    }

    public WebSocketService GetWebSocketService()
    {
        return _webSocketService;
    }

    /// <summary>
    /// The payload is the second base64url part of header.payload.signature.
    /// </summary>
    private static List<Claim> ReadClaims(string token)
    {
        var payload = token.Split('.')[1].Replace('-', '+').Replace('_', '/');
        payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');

        var values = JsonConvert.DeserializeObject<Dictionary<string, object>>(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));

        return values.Select(v => new Claim(v.Key, v.Value.ToString())).ToList();
    }
}
