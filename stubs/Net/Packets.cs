// Stand-in for Microsoft.Xna.Framework.Net.PacketWriter/PacketReader: binary packet buffers with XNA vector types.
using System.IO;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Builds one packet; SendData sends and empties it.
    /// </summary>
    public class PacketWriter : BinaryWriter
    {
        /// <summary>
        /// Makes an empty packet.
        /// </summary>
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        /// <summary>
        /// Writes a Vector2 as two floats.
        /// </summary>
        public void Write(Vector2 value)
        {
            Write(value.X);
            Write(value.Y);
        }

        internal byte[] TakeBytes()
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] bytes = stream.ToArray();
            stream.SetLength(0);
            return bytes;
        }
    }

    /// <summary>
    /// Reads one received packet; ReceiveData fills it.
    /// </summary>
    public class PacketReader : BinaryReader
    {
        /// <summary>
        /// Makes an empty reader.
        /// </summary>
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        /// <summary>
        /// Size of the packet held.
        /// </summary>
        public int Length
        {
            get { return (int)BaseStream.Length; }
        }

        /// <summary>
        /// Read position inside the packet.
        /// </summary>
        public int Position
        {
            get { return (int)BaseStream.Position; }
            set { BaseStream.Position = value; }
        }

        /// <summary>
        /// Reads a Vector2 written as two floats.
        /// </summary>
        public Vector2 ReadVector2()
        {
            float x = ReadSingle();
            return new Vector2(x, ReadSingle());
        }

        internal void Fill(byte[] bytes)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(bytes, 0, bytes.Length);
            stream.Position = 0;
        }
    }
}
