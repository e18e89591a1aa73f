using KryptonWeb.Client.Interface;
using KryptonWeb.Shared.Models.Darkorbit;
using Newtonsoft.Json;
using Packets;

namespace KryptonWeb.Client.Packets.Read;

/// <summary>
/// The answer to RequestAccountsStatus: the bot's online flag, then the accounts as
/// ResponseAllDarkorbitAccounts lays them out.
/// </summary>
public class DarkorbitAccountResponse : IPacket
{
    public const short ID = 42;

    public bool IsBotOnline { get; set; }

    public List<DarkorbitUser> Users { get; set; }

    public void Read(ByteParser parser)
    {
        IsBotOnline = parser.ReadBoolean();

        Users = new List<DarkorbitUser>();

        var count = parser.ReadShort();

        for (int i = 0; i < count; i++)
        {
            var acc = JsonConvert.DeserializeObject<DarkorbitUser>(parser.ReadUTFLong());

            if (acc is not null)
            {
                Users.Add(acc);
            }
        }
    }

    public byte[] Write()
    {
        throw new NotImplementedException();
    }
}
