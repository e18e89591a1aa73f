using KryptonWeb.Client.Interface;
using Packets;

namespace KryptonWeb.Client.Packets.Read;

public class StartBotSessionResponse : IPacket
{
    public const short ID = 46;

    public bool Success { get; set; }

    /// <summary>
    /// True when the bot was started, false when it was stopped.
    /// </summary>
    public bool Start { get; set; }

    public void Read(ByteParser parser)
    {
        Success = parser.ReadBoolean();

        Start = parser.ReadBoolean();
    }

    public byte[] Write()
    {
        throw new NotImplementedException();
    }
}
