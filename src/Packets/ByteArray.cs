/*
 * Serializes packet fields into a growable byte list. Each numeric writer takes BitConverter's
 * bytes and reverses them, so on little-endian hardware values come out big-endian, matching how
 * ByteParser reads them. Raw buffers and single bytes are appended unchanged. Strings are UTF-8
 * with a 16-bit or 32-bit byte-length prefix. ToByteArray copies the bytes out, and Dispose clears
 * the list.
 */
namespace Packets;

public class ByteArray : IDisposable
{
    public List<byte> Message;
    public bool NROL;

    private bool _disposed;

    /// <summary>
    /// Starts the buffer with the ID as its first two bytes.
    /// </summary>
    public ByteArray(short ID, bool NeedReverseOrLength = true)
    {
        this.Message = [];
        this.NROL = NeedReverseOrLength;
        this.WriteShort(ID);
    }

    public ByteArray(bool NeedReverseOrLenght = false)
    {
        this.Message = [];
        NROL = NeedReverseOrLenght;
    }

    public void SetNROL(bool to)
    {
        NROL = to;
    }

    public void WriteInt(int num)
    {
        // Example on little-endian hardware: BitConverter gives 2001 as D1 07 00 00, and reversing
        // it yields 00 00 07 D1.
        this.Write(BitConverter.GetBytes(num), true);
    }

    public void WriteUint(uint num)
    {
        this.Write(BitConverter.GetBytes(num), true);
    }

    public void WriteShort(short num)
    {
        this.Write(BitConverter.GetBytes(num), true);
    }

    public void WriteDouble(double num)
    {
        this.Write(BitConverter.GetBytes(num), true);
    }

    public void WriteLong(long num)
    {
        this.Write(BitConverter.GetBytes(num), true);
    }

    public void WriteUlong(ulong num)
    {
        this.Write(BitConverter.GetBytes(num), true);
    }

    public void WriteFloat(float num)
    {
        this.Write(BitConverter.GetBytes(num), true);
    }

    public void WriteByte(byte b)
    {
        this.Message.Add(b);
    }

    public void WriteUTF(string String)
    {
        // A null string is written as length 0 with no bytes.
        if (String is null) String = "";

        var buffer = System.Text.Encoding.UTF8.GetBytes(String);

        // The prefix counts bytes, not chars: "é" adds 2. A length above 32767 does not fit the
        // signed 16-bit prefix.
        this.WriteShort((short)buffer.Length);

        Write(buffer);
    }

    /// <summary>
    /// Appends the UTF-8 bytes with no length prefix and without replacing null, so the reader must
    /// know the length some other way.
    /// </summary>
    public void WriteUTF1(string String)
    {
        var buffer = System.Text.Encoding.UTF8.GetBytes(String);
        Write(buffer);
    }

    public void WriteUTFLong(string String)
    {
        if (String is null) String = "";

        var buffer = System.Text.Encoding.UTF8.GetBytes(String);

        // A 4-byte length, which is the layout ByteParser.ReadUTFLong expects.
        this.WriteInt(buffer.Length);

        Write(buffer);
    }

    public void WriteBoolean(bool param)
    {
        // true is the byte 1 and false is 0; ByteParser.ReadBoolean accepts only 1 as true.
        Write([(byte)(param ? 1 : 0)]);
    }

    /// <summary>
    /// isInt reverses the byte order, turning BitConverter's little-endian output big-endian.
    /// Without isInt, the bytes go in unchanged.
    /// </summary>
    public void Write(byte[] bytes, bool isInt = false)
    {
        if (isInt)
        {
            for (int i = bytes.Length - 1; i > -1; i--)
            {
                this.Message.Add(bytes[i]);
            }
        }
        else
        {
            this.Message.AddRange(bytes);
        }
    }

    public byte[] ToByteArray()
    {
        // Returns a copy, so later writes do not alter arrays already returned.
        return this.Message.ToArray();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // The _disposed guard makes a second Dispose do nothing.
        if (!_disposed)
        {
            if (disposing)
            {
                this.Message?.Clear();
            }

            _disposed = true;
        }
    }
}
