/*
 * Builds a ping that is only the 16-bit ID 2001 with no body. Read does nothing because a ping
 * carries no fields.
 */
using Packets;
using KryptonWeb.Client.Interface;

namespace Client.Packets.Write;

public class Ping : IPacket
{
    public const short ID = 2001;

    public void Read(ByteParser parser)
    {
    }

    public byte[] Write()
    {
        var b = new ByteArray(false);

        // 2001 goes out big-endian as 07 D1.
        b.WriteShort(ID);

        return b.ToByteArray();
    }
}
