/*
 * Decodes the reply that lists accounts. The reply is a 16-bit big-endian count followed by that
 * many UTF-8 JSON strings, each with a 32-bit length prefix. Each string is deserialized into a
 * DarkorbitUser.
 */
using KryptonWeb.Client.Interface;
using KryptonWeb.Shared.Models.Darkorbit;
using Newtonsoft.Json;
using Packets;

namespace Client.Packets.Read.Admin;

public class ResponseAllDarkorbitAccounts : IPacket
{
    public const short ID = 23452;

    public List<DarkorbitUser> Accounts { get; set; }
    
    public void Read(ByteParser parser)
    {
        Accounts = new List<DarkorbitUser>();

        // A zero or negative count skips the loop, so Accounts stays empty.
        var count = parser.ReadShort();

        for (int i = 0; i < count; i++)
        {
            var raw = parser.ReadUTFLong();
            
            var acc = JsonConvert.DeserializeObject<DarkorbitUser>(raw);

            // JSON that deserializes to null, such as the literal null, is dropped. Accounts can
            // therefore hold fewer entries than count.
            if (acc is not null)
            {
                Accounts.Add(acc);
            }
        }
    }

    public byte[] Write()
    {
        throw new NotImplementedException();
    }
}
