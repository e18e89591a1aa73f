/*
 * Checks the wire format in both directions. Each incoming packet type is built byte by byte with
 * ByteArray and decoded through PacketService, each outgoing request's Write is compared to exact
 * bytes, and the byte helpers' edge cases are pinned down. Shorts and ints are big-endian and
 * strings carry a two-byte length prefix throughout, so each expected array can be read field by
 * field.
 */
using Client.Packets.Read;
using Client.Packets.Read.Admin;
using Client.Packets.Write;
using Client.Packets.Write.Admin;
using KryptonWeb.Client.Interface;
using KryptonWeb.Client.Packets.Read;
using KryptonWeb.Client.Packets.Write;
using KryptonWeb.Client.Services;
using Packets;
using Xunit;

namespace KryptonWeb.Tests;

public class PacketTests
{
    /// <summary>
    /// Writes the id through the constructor, lets the body add the fields, then decodes. IsType
    /// fails unless PacketService returns exactly a T, and it returns the packet already typed.
    /// </summary>
    private static T Decode<T>(short id, Action<ByteArray> body) where T : IPacket
    {
        var b = new ByteArray(id);
        body(b);
        return Assert.IsType<T>(new PacketService().GetPacket(b.ToByteArray()));
    }

    /// <summary>
    /// One account as the server sends it, reused as the payload of several packets.
    /// </summary>
    private const string Pilot = "{\"UserData\":{\"Username\":\"Pilot1\"},\"MapName\":\"1-1\",\"PositionX\":5,\"State\":\"Started\"}";

    [Fact]
    public void IncomingPacketsDecodeFromTheServersLayout()
    {
        var login = Decode<LoginResponse>(LoginResponse.ID, b => { b.WriteBoolean(false); b.WriteUTF("Bad token"); });
        Assert.Equal((false, "Bad token"), (login.Success, login.Message));

        var action = Decode<ActionResponse>(ActionResponse.ID, b => { b.WriteBoolean(true); b.WriteUTF("é"); });
        Assert.Equal((true, "é"), (action.Success, action.Message));

        // Accounts that are JSON null are skipped.
        var accounts = Decode<DarkorbitAccountResponse>(DarkorbitAccountResponse.ID, b =>
        {
            b.WriteBoolean(true);
            // The count is 2 for two entries; Single below then shows that only Pilot1 is kept.
            b.WriteShort(2);
            b.WriteUTFLong(Pilot);
            b.WriteUTFLong("null");
        });
        Assert.True(accounts.IsBotOnline);
        var pilot = Assert.Single(accounts.Users);
        Assert.Equal(("Pilot1", "1-1", 5, "Started"), (pilot.UserData.Username, pilot.MapName, pilot.PositionX, pilot.State));

        // The minimap packet keeps the JSON as text: what comes out equals what went in.
        Assert.Equal(Pilot, Decode<AccountMinimapResponse>(AccountMinimapResponse.ID, b => b.WriteUTFLong(Pilot)).AccountJson);

        var session = Decode<StartBotSessionResponse>(StartBotSessionResponse.ID, b => { b.WriteBoolean(true); b.WriteBoolean(false); });
        Assert.Equal((true, false), (session.Success, session.Start));

        // Byte 2 is Paused, the same value that BotStatusRequest writes for Paused.
        var status = Decode<BotStatusResponse>(BotStatusResponse.ID, b => { b.WriteBoolean(true); b.WriteByte(2); });
        Assert.Equal((true, BotStatusResponse.Status.Paused), (status.Success, status.State));

        Assert.Equal(["a", "b"], Decode<ResponseAccountsNames>(ResponseAccountsNames.ID, b => { b.WriteShort(2); b.WriteUTF("a"); b.WriteUTF("b"); }).AccountsNames);
        // A negative count leaves the list empty.
        Assert.Empty(Decode<ResponseAccountsNames>(ResponseAccountsNames.ID, b => b.WriteShort(-1)).AccountsNames);

        // Here the null entry comes first, so skipping it does not depend on its position.
        Assert.Equal("Pilot1", Assert.Single(Decode<ResponseAllDarkorbitAccounts>(ResponseAllDarkorbitAccounts.ID, b =>
        {
            b.WriteShort(2);
            b.WriteUTFLong("null");
            b.WriteUTFLong(Pilot);
        }).Accounts).UserData.Username);
        // Broken JSON is not skipped like null: decoding throws, and ThrowsAny accepts any
        // exception type.
        Assert.ThrowsAny<Exception>(() => Decode<ResponseAllDarkorbitAccounts>(ResponseAllDarkorbitAccounts.ID, b => { b.WriteShort(1); b.WriteUTFLong("{"); }));

        // Only byte 1 is true, and a short of 0x8000 or more arrives negative.
        var user = Decode<UserDataResponse>(UserDataResponse.Id, b => { b.WriteByte(2); b.WriteShort(-2); b.WriteInt(7); b.WriteBoolean(true); });
        Assert.Equal((false, -2, 7, true), (user.IsBotOnline, user.RunningAccounts, user.ValidLicenses, user.ToolLicense));

        // A short packet gives zeros for the missing fields.
        var server = Decode<ResponseServerData>(ResponseServerData.ID, b => { b.WriteInt(1); b.WriteInt(256); });
        Assert.Equal((1, 256, 0, 0, 0), (server.TickCount, server.UserCount, server.TcpConnectionCount, server.WebsocketConnectionCount, server.ToolConnectionCount));

        // An id that no packet type claims, 0x7F7F, gives null rather than an exception.
        Assert.Null(new PacketService().GetPacket([0x7F, 0x7F]));
    }

    [Fact]
    public void OutgoingPacketsWriteTheirBytes()
    {
        // A request without fields is only its id as a big-endian short: 00 29 is 41.
        Assert.Equal([0x00, 0x29], new RequestAccountsStatus().Write());
        Assert.Equal([0x00, 0x26], new RequestAccountsName().Write());
        Assert.Equal([0x00, 0x2B, 0x00, 0x02, 0x61, 0x62], new RequestAccountStatus("ab").Write());
        Assert.Equal([0x00, 0x2D, 0x01], new StartBotSessionRequest(true).Write());
        Assert.Equal([0x00, 0x2F, 0x00, 0x01, 0x61, 0x02], new BotStatusRequest("a", BotStatusResponse.Status.Paused).Write());
        Assert.Equal([0x07, 0xD1], new Ping().Write());
        // The int 5 takes four big-endian bytes after the id 02 D3.
        Assert.Equal([0x02, 0xD3, 0x00, 0x00, 0x00, 0x05], new UserDataRequest(5).Write());
        Assert.Equal([0x5B, 0x9B], new RequestAllDarkorbitAccounts().Write());
        Assert.Equal([0x03, 0xDC], new RequestSeverData().Write());
    }

    [Fact]
    public void ByteLayerKeepsItsEdgeCases()
    {
        // Null goes out as an empty string, and the prefix counts UTF-8 bytes.
        var b = new ByteArray();
        b.WriteUTF(null!);
        b.WriteUTF("é");
        // Null gives a zero length with no bytes. é is one character but two UTF-8 bytes, C3 A9,
        // so its prefix is 2.
        Assert.Equal([0x00, 0x00, 0x00, 0x02, 0xC3, 0xA9], b.ToByteArray());

        // Big-endian reads, then zeros past the end.
        var parser = new ByteParser([0xFF, 0xFF, 0x00, 0x00, 0x01, 0x00], false);
        // With false no id is taken, so ID is 0 and ReadShort gets FF FF, which is -1. The next
        // four bytes, 00 00 01 00, make 256, and Read past the end gives 0.
        Assert.Equal((0, -1, 256, 0), (parser.ID, parser.ReadShort(), parser.ReadInt(), parser.Read()));

        // A length past the end reads as an empty string, leaving the position after the prefix.
        parser = new ByteParser([0x00, 0x01, 0x00, 0x09, 0x61], 5);
        // The id comes from 00 01, then 00 09 asks for 9 bytes where only one is left.
        Assert.Equal((1, "", 4), (parser.ID, parser.ReadUTF(), parser.Buffer));
        var krypton = new ByteParserKrypton([0x00, 0x09, 0x61], 3);
        // Here 00 09 is read as the id, 9; the string read still gives an empty string and leaves
        // the position at 3.
        Assert.Equal((9, "", 3), (krypton.ID, krypton.ReadUTF(), krypton.Buffer));

        krypton = new ByteParserKrypton([0x07, 0xD1, 0x01], true);
        // With true, the first short, 07 D1, becomes Length 2001 instead of the id, which stays 0,
        // and the next byte, 01, reads as true.
        Assert.Equal((2001, 0, true), (krypton.Length, krypton.ID, krypton.ReadBoolean()));

        // Longs and floats go out big-endian and both parsers read them back.
        var numbers = new ByteArray(1);
        numbers.WriteLong(-2);
        numbers.WriteUlong(3);
        numbers.WriteFloat(2.5f);
        parser = new ByteParser(numbers.ToByteArray(), 0);
        Assert.Equal((-2L, 3L, 2.5), (parser.ReadLong(), parser.ReadLong(), parser.ReadFloat()));
        krypton = new ByteParserKrypton(numbers.ToByteArray(), 0);
        Assert.Equal((-2L, 3L, 2.5), (krypton.ReadLong(), krypton.ReadLong(), krypton.ReadFloat()));
    }
}
