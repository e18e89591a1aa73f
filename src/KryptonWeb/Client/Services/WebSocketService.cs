using System.Net.WebSockets;
using KryptonWeb.Client.Interface;

namespace KryptonWeb.Client.Services;

/// <summary>
/// The one packet socket to the server at "ws" on the app's own origin. The browser's socket cannot
/// set headers, so the token goes in the query string; the server answers with LoginResponse.
/// </summary>
public class WebSocketService : IAsyncDisposable
{
    private readonly PacketService _packetService;
    private readonly Uri _baseAddress;
    private ClientWebSocket? _socket;

    public event EventHandler<EventArgs>? OnConnected;
    public event EventHandler<IPacket>? OnMessage;
    public event EventHandler<Exception>? OnError;

    public WebSocketService(PacketService packetService, HttpClient httpClient)
    {
        _packetService = packetService;
        _baseAddress = httpClient.BaseAddress!;
    }

    public bool IsConnected()
    {
        return _socket?.State == WebSocketState.Open;
    }

    /// <summary>
    /// Connects, then receives until the socket closes. Does nothing while a socket is open or
    /// opening, so concurrent callers share one.
    /// </summary>
    public async Task ConnectAsync(string token)
    {
        if (_socket?.State is WebSocketState.Open or WebSocketState.Connecting)
        {
            return;
        }

        var uri = new UriBuilder(new Uri(_baseAddress, "ws"))
        {
            Scheme = _baseAddress.Scheme == "https" ? "wss" : "ws",
            Query = "token=" + Uri.EscapeDataString(token)
        };

        var socket = new ClientWebSocket();
        _socket = socket;

        try
        {
            await socket.ConnectAsync(uri.Uri, CancellationToken.None);
            OnConnected?.Invoke(this, EventArgs.Empty);
            await Receive(socket);
        }
        catch (Exception e) when (_socket == socket)
        {
            OnError?.Invoke(this, e);
        }
    }

    private async Task Receive(ClientWebSocket socket)
    {
        var buffer = new byte[8192];

        while (socket.State == WebSocketState.Open)
        {
            using var message = new MemoryStream();
            WebSocketReceiveResult result;

            do
            {
                result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                message.Write(buffer, 0, result.Count);
            } while (!result.EndOfMessage);

            if (result.MessageType == WebSocketMessageType.Close)
            {
                return;
            }

            var packet = _packetService.GetPacket(message.ToArray());

            if (packet is not null)
            {
                OnMessage?.Invoke(this, packet);
            }
        }
    }

    /// <summary>
    /// Sends packet.Write() as one binary message; nothing is sent while the socket is closed.
    /// </summary>
    public async Task SendAsync(IPacket packet)
    {
        if (IsConnected())
        {
            await _socket!.SendAsync(packet.Write(), WebSocketMessageType.Binary, true, CancellationToken.None);
        }
    }

    public async ValueTask DisposeAsync()
    {
        var socket = _socket;
        _socket = null;

        if (socket?.State == WebSocketState.Open)
        {
            await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
        }

        socket?.Dispose();
    }
}
