using KryptonWeb.Client.Interface;
using Packets;

namespace KryptonWeb.Client.Packets.Read;

/// <summary>
/// The server's answer to the socket's sign-in: a boolean, then the reason as a string.
/// </summary>
public class LoginResponse : IPacket
{
    public const short ID = 100;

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
