using KryptonWeb.Client.Interface;
using Packets;

namespace KryptonWeb.Client.Packets.Write;

/// <summary>
/// Asks for one account by its username; the server answers with AccountMinimapResponse.
/// </summary>
public class RequestAccountStatus : IPacket
{
    public const short ID = 43;

    public string Username { get; set; }

    public RequestAccountStatus(string username)
    {
        Username = username;
    }

    public void Read(ByteParser parser)
    {
        throw new NotImplementedException();
    }

    public byte[] Write()
    {
        var b = new ByteArray();

        b.WriteShort(ID);

        b.WriteUTF(Username);

        return b.ToByteArray();
    }
}
