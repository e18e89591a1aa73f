using KryptonWeb.Client.Interface;
using Packets;

namespace KryptonWeb.Client.Packets.Write;

/// <summary>
/// The server answers with StartBotSessionResponse.
/// </summary>
public class StartBotSessionRequest : IPacket
{
    public const short ID = 45;

    /// <summary>
    /// True starts the bot, false stops it.
    /// </summary>
    public bool Start { get; set; }

    public StartBotSessionRequest(bool start)
    {
        Start = start;
    }

    public void Read(ByteParser parser)
    {
        throw new NotImplementedException();
    }

    public byte[] Write()
    {
        var b = new ByteArray();

        b.WriteShort(ID);

        b.WriteBoolean(Start);

        return b.ToByteArray();
    }
}
