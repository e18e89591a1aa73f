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

        // The literal matches ID; 2001 goes out big-endian as 07 D1.
        b.WriteShort(2001);

        return b.ToByteArray();
    }
}
