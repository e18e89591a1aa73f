using KryptonWeb.Client.Interface;
using Packets;

namespace KryptonWeb.Client.Packets.Write;

/// <summary>
/// Just the two-byte ID; the server answers with ResponseAccountsNames.
/// </summary>
public class RequestAccountsName : IPacket
{
    public const short ID = 38;

    public void Read(ByteParser parser)
    {
        throw new NotImplementedException();
    }

    public byte[] Write()
    {
        var b = new ByteArray();

        b.WriteShort(ID);

        return b.ToByteArray();
    }
}
