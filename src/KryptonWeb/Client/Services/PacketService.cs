using Client.Packets.Read;
using Client.Packets.Read.Admin;
using KryptonWeb.Client.Interface;
using KryptonWeb.Client.Packets.Read;
using Packets;

namespace KryptonWeb.Client.Services;

/// <summary>
/// Turns one received socket message into its incoming packet, chosen by the two-byte ID.
/// </summary>
public class PacketService
{
    /// <summary>
    /// Returns null for an ID that no incoming packet carries.
    /// </summary>
    public IPacket? GetPacket(byte[] message)
    {
        var parser = new ByteParser(message, message.Length);

        IPacket? packet = parser.ID switch
        {
            LoginResponse.ID => new LoginResponse(),
            DarkorbitAccountResponse.ID => new DarkorbitAccountResponse(),
            AccountMinimapResponse.ID => new AccountMinimapResponse(),
            StartBotSessionResponse.ID => new StartBotSessionResponse(),
            BotStatusResponse.ID => new BotStatusResponse(),
            ActionResponse.ID => new ActionResponse(),
            ResponseAccountsNames.ID => new ResponseAccountsNames(),
            ResponseAllDarkorbitAccounts.ID => new ResponseAllDarkorbitAccounts(),
            ResponseServerData.ID => new ResponseServerData(),
            UserDataResponse.Id => new UserDataResponse(),
            _ => null
        };

        packet?.Read(parser);

        return packet;
    }
}
