/*
 * Builds the server-status request. It is two bytes, the ID 988 written big-endian as 03 DC, and
 * nothing else.
 */
using KryptonWeb.Client.Interface;
using Packets;

namespace Client.Packets.Write.Admin;

public class RequestSeverData : IPacket
{
    public const short Id = 988;
    
    public void Read(ByteParser parser)
    {
        throw new NotImplementedException();
    }

    public byte[] Write()
    {
        var b = new ByteArray();
        
        b.WriteShort(Id);

        return b.ToByteArray();
    }
}
