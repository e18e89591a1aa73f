using KryptonWeb.Client.Interface;
using Packets;

namespace KryptonWeb.Client.Packets.Read;

/// <summary>
/// The answer to BotStatusRequest: whether the account was set to State.
/// </summary>
public class BotStatusResponse : IPacket
{
    public const short ID = 48;

    public enum Status
    {
        Stopped,
        Started,
        Paused
    }

    public bool Success { get; set; }

    public Status State { get; set; }

    public void Read(ByteParser parser)
    {
        Success = parser.ReadBoolean();

        State = (Status)parser.ReadByte();
    }

    public byte[] Write()
    {
        throw new NotImplementedException();
    }
}
