/*
 * Decodes a user-status reply, read in this order: a one-byte flag, a 16-bit count, a 32-bit count
 * and a second one-byte flag.
 */
using KryptonWeb.Client.Interface;
using Packets;

namespace Client.Packets.Read.Admin;

public class UserDataResponse : IPacket
{
    public const short Id = 724;

    public bool IsBotOnline { get; set; }
    
    public int RunningAccounts { get; set; }

    public int ValidLicenses { get; set; }

    public bool ToolLicense { get; set; }

    public void Read(ByteParser parser)
    {
        // Only a byte equal to 1 reads as true; 2 or any other nonzero byte gives false.
        IsBotOnline = parser.ReadBoolean();

        // Only two bytes are read, so the value stays within -32768..32767 even though the
        // property is an int.
        RunningAccounts = parser.ReadShort();
        
        ValidLicenses = parser.ReadInt();

        ToolLicense = parser.ReadBoolean();
    }

    public byte[] Write()
    {
        throw new NotImplementedException();
    }
}
