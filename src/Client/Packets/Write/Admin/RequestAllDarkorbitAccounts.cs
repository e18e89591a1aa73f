/*
 * Builds the request for the full account list. The packet is only the 16-bit ID 23451, written
 * big-endian, with no body.
 */
using KryptonWeb.Client.Interface;
using Packets;

namespace Client.Packets.Write.Admin;

public class RequestAllDarkorbitAccounts : IPacket
{
    public const short ID = 23451;

    /// <summary>
    /// Left empty because the packet carries no fields.
    /// </summary>
    public void Read(ByteParser parser)
    {
    }

    public byte[] Write()
    {
        var b = new ByteArray(false);

        b.WriteShort(ID);

        return b.ToByteArray();
    }
}
