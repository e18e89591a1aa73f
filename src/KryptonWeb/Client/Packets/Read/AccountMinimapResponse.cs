using KryptonWeb.Client.Interface;
using Packets;

namespace KryptonWeb.Client.Packets.Read;

/// <summary>
/// The answer to RequestAccountStatus.
/// </summary>
public class AccountMinimapResponse : IPacket
{
    public const short ID = 44;

    public string AccountJson { get; set; }

    public void Read(ByteParser parser)
    {
        // One account as JSON, with a four-byte length prefix.
        AccountJson = parser.ReadUTFLong();
    }

    public byte[] Write()
    {
        throw new NotImplementedException();
    }
}
