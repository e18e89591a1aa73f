/*
 * A big-endian reader like ByteParser, with two differences. The bool constructor reads the first
 * two bytes into Length rather than ID. ReadUTF returns an empty string on a bad length without
 * logging.
 */
using System.Text;

namespace Packets;

public class ByteParserKrypton
{
    public byte[] Array { get; set; }
    public int Buffer;
    public int Length;
    public short ID { get; set; }

    public ByteParserKrypton(byte[] bytes, int len)
    {
        Length = len;
        Array = bytes;
        // Takes the first two bytes as the ID and stores len as given, leaving Buffer at 2.
        ID = this.ReadShort();
    }

    public ByteParserKrypton(byte[] bytes, bool isLength)
    {
        Array = bytes;
        // Here the first two bytes are a length header. ID stays 0 and Buffer ends at 2.
        Length = ReadShort();
    }

    public int Read()
    {
        // Past the end it returns 0 without advancing, so over-reads decode as zeros.
        if (Buffer < Array.Length)
        {
            return Array[Buffer++];
        }
        return 0;
    }

    public byte ReadByte()
    {
        return (byte)Read();
    }

    public short ReadShort()
    {
        // Bytes 03 DC read as 988.
        return (short)((Read() << 8) | (Read() & 0xFF));
    }

    public int ReadInt()
    {
        return ((Read() & 0xFF) << 24) |
               ((Read() & 0xFF) << 16) |
               ((Read() & 0xFF) << 8) |
               (Read() & 0xFF);
    }

    public long ReadLong()
    {
        return ((long)(Read() & 0xFF) << 56) |
               ((long)(Read() & 0xFF) << 48) |
               ((long)(Read() & 0xFF) << 40) |
               ((long)(Read() & 0xFF) << 32) |
               ((long)(Read() & 0xFF) << 24) |
               ((long)(Read() & 0xFF) << 16) |
               ((long)(Read() & 0xFF) << 8) |
               (Read() & 0xFF);
    }

    public double ReadDouble()
    {
        return BitConverter.Int64BitsToDouble(this.ReadLong());
    }

    public double ReadFloat()
    {
        return BitConverter.Int32BitsToSingle(this.ReadInt());
    }

    public string ReadUTF()
    {
        try
        {
            // A negative or too-large length throws in GetString and yields "". Buffer is then
            // left two bytes past where the call began.
            var stringLength = this.ReadShort();
            var res = Encoding.UTF8.GetString(this.Array, this.Buffer, stringLength);
            this.Buffer += stringLength;
            return res;
        }
        catch (ArgumentOutOfRangeException e)
        {
            return "";
        }
    }

    public bool ReadBoolean()
    {
        // Only the byte 1 reads as true.
        return this.Read() == 1;
    }
}
