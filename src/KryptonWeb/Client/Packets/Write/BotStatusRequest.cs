/*
 * Encodes a request to set one account's bot state; it is only written, so Read throws.
 */
using KryptonWeb.Client.Interface;
using KryptonWeb.Client.Packets.Read;
using Packets;

namespace KryptonWeb.Client.Packets.Write;

/// <summary>
/// Sets one account, by its username, to State; the server answers with BotStatusResponse.
/// </summary>
public class BotStatusRequest : IPacket
{
    public const short ID = 47;

    public string Username { get; set; }

    public BotStatusResponse.Status State { get; set; }

    public BotStatusRequest(string username, BotStatusResponse.Status state)
    {
        Username = username;
        State = state;
    }

    public void Read(ByteParser parser)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Layout: the id 47 as a big-endian short, the username with a two-byte length prefix, then
    /// the state as one byte; for "a" and Paused that is 00 2F 00 01 61 02.
    /// </summary>
    public byte[] Write()
    {
        var b = new ByteArray();

        b.WriteShort(ID);

        b.WriteUTF(Username);

        b.WriteByte((byte)State);

        return b.ToByteArray();
    }
}
