/*
 * Packets fill themselves from a ByteParser and serialize themselves to bytes.
 */
using Packets;

namespace KryptonWeb.Client.Interface
{
    public interface IPacket
    {
        void Read(ByteParser parser);
        byte[] Write();
    }
}
