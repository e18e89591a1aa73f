/*
 * Decodes a list of account names: a 16-bit count, then that many strings, each with its own
 * 16-bit byte-length prefix.
 */
using KryptonWeb.Client.Interface;
using Packets;

namespace Client.Packets.Read;

public class ResponseAccountsNames : IPacket
{
    public const short ID = 39;

    public List<string> AccountsNames { get; set; }
    
    public void Read(ByteParser parser)
    {
        AccountsNames = new List<string>();

        // A zero or negative count leaves AccountsNames empty.
        short count = parser.ReadShort();

        for (int i = 0; i < count; i++)
        {
            AccountsNames.Add(parser.ReadUTF());
        }
    }

    public byte[] Write()
    {
        throw new NotImplementedException();
    }
}
