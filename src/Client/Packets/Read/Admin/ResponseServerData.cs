/*
 * Decodes the server-status reply into five 32-bit big-endian counters, read in fixed order: tick
 * count, users, and then the TCP, WebSocket and tool connection counts.
 */
using KryptonWeb.Client.Interface;
using Packets;

namespace Client.Packets.Read.Admin;

public class ResponseServerData : IPacket
{
    public const short ID = 989;

    public int TickCount { get; set; }
    public int UserCount { get; set; }

    public int TcpConnectionCount { get; set; }
    public int WebsocketConnectionCount { get; set; }
    public int ToolConnectionCount { get; set; }
    
    /// <summary>
    /// The read order must match the sender byte for byte. A short payload yields zeros, because
    /// ByteParser.Read returns 0 past the end.
    /// </summary>
    public void Read(ByteParser parser)
    {
        TickCount = parser.ReadInt();
        
        UserCount = parser.ReadInt();
        
        TcpConnectionCount = parser.ReadInt();
        
        WebsocketConnectionCount = parser.ReadInt();
        
        ToolConnectionCount = parser.ReadInt();
    }

    public byte[] Write()
    {
        throw new NotImplementedException();
    }
}
