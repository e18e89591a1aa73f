/*
 * Reads big-endian values from a received packet, moving the Buffer cursor forward one byte per
 * read. Reading past the end yields 0 rather than throwing, so a truncated packet decodes as
 * zeros. The (bytes, len) constructor reads the first two bytes as the packet ID before any field
 * is read; the other constructor leaves the cursor at 0 and ID at 0. If a string's length prefix
 * is out of range, the ID is logged and an empty string is returned.
 */
using System.Text;

namespace Packets
{
    public class ByteParser
    {
        public byte[] Array { get; set; }
        public int Buffer;
        public int Length;
        public short ID { get; set; }

        public ByteParser(byte[] bytes, int len)
        {
            Length = len;
            Array = bytes;
            // Leaves Buffer at 2, so field reads start after the ID.
            this.ID = this.ReadShort();
        }

        public ByteParser(byte[] bytes, bool isLength)
        {
            // Buffer starts at 0, so the first read returns the first byte of the array.
            Array = bytes;
        }

        public int Read()
        {
            // Returns the next byte as 0..255 and advances. At the end it returns 0 and leaves
            // Buffer unchanged.
            if (Buffer < Array.Length)
            {
                return Array[Buffer++];
            }
            return 0;
        }

        public byte ReadByte()
        {
            return (byte)this.Read();
        }

        public short ReadShort()
        {
            // Example: bytes 07 D1 give (7 << 8) | 0xD1 = 2001, and FF FF gives -1 after the cast.
            // C# evaluates the left Read first.
            return (short)((this.Read() << 8) | this.Read() & 0xFF);
        }

        public int ReadInt()
        {
            // Most significant byte first: 00 00 01 00 gives 256.
            return ((this.Read() & 0xFF) << 24) |
                   ((this.Read() & 0xFF) << 16) |
                   ((this.Read() & 0xFF) << 8) |
                   (this.Read() & 0xFF);
        }

        public long ReadLong()
        {
            return ((long)(this.Read() & 0xFF) << 56) |
                   ((long)(this.Read() & 0xFF) << 48) |
                   ((long)(this.Read() & 0xFF) << 40) |
                   ((long)(this.Read() & 0xFF) << 32) |
                   ((long)(this.Read() & 0xFF) << 24) |
                   ((long)(this.Read() & 0xFF) << 16) |
                   ((long)(this.Read() & 0xFF) << 8) |
                   (this.Read() & 0xFF);
        }

        public double ReadDouble()
        {
            return BitConverter.Int64BitsToDouble(this.ReadLong());
        }

        public double ReadFloat()
        {
            // Reinterprets the 32 bits from ReadInt as a float, then widens it to double.
            return BitConverter.Int32BitsToSingle(this.ReadInt());
        }

        public string ReadUTF()
        {
            try
            {
                // The prefix is signed, so values 0x8000 and above are negative. A negative
                // length, or one past the array end, throws in GetString and lands in the catch.
                var stringLength = this.ReadShort();
                var res = Encoding.UTF8.GetString(this.Array, this.Buffer, stringLength);
                // The cursor advances only after a successful decode. On failure it stays just
                // after the prefix.
                this.Buffer += stringLength;
                return res;
            }
            catch (ArgumentOutOfRangeException e)
            {
                Console.WriteLine("invalid packetID: " + this.ID);
                return "";
            }
        }
        
        public string ReadUTFLong()
        {
            try
            {
                // Same as ReadUTF but with a 4-byte length prefix, matching
                // ByteArray.WriteUTFLong.
                var stringLength = this.ReadInt();
                var res = Encoding.UTF8.GetString(this.Array, this.Buffer, stringLength);
                this.Buffer += stringLength;
                return res;
            }
            catch (ArgumentOutOfRangeException e)
            {
                Console.WriteLine("invalid packetID: " + this.ID);
                return "";
            }
        }

        public bool ReadBoolean()
        {
            // Only the byte 1 is true; 0, 2, or a read past the end gives false.
            return this.Read() == 1;
        }
    }
}
