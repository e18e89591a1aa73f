/*
 * Decodes packet 49, the server's answer to an action: a boolean for success, then a
 * length-prefixed string message; it is only read, so Write throws.
 */
using KryptonWeb.Client.Interface;
using Packets;

namespace KryptonWeb.Client.Packets.Read;

public class ActionResponse : IPacket
{
    public const short ID = 49;

    public bool Success { get; set; }

    public string Message { get; set; }

    public void Read(ByteParser parser)
    {
        Success = parser.ReadBoolean();

        Message = parser.ReadUTF();
    }

    public byte[] Write()
    {
        throw new NotImplementedException();
    }
}
