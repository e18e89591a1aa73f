/*
 * Builds a request for one user's data. It is the 16-bit ID 723 followed by the 32-bit user ID,
 * both big-endian, six bytes in all.
 */
using KryptonWeb.Client.Interface;
using Packets;

namespace Client.Packets.Write.Admin;

public class UserDataRequest : IPacket
{
    public const short Id = 723;

    public int UserId { get; set; }

    /// <summary>
    /// The user ID is fixed here and is the only field sent after the packet ID.
    /// </summary>
    public UserDataRequest(int userId)
    {
        UserId = userId;
    }

    public void Read(ByteParser parser)
    {
        throw new NotImplementedException();
    }

    public byte[] Write()
    {
        var b = new ByteArray();
        
        b.WriteShort(Id);
        
        b.WriteInt(UserId);

        return b.ToByteArray();
    }
}
