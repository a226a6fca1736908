/*
 * Copies a stream's whole contents into a byte array, seeking to the start first and reading one
 * byte at a time up to Length.
 */
using System.IO;

namespace SubdivisionMetronome.Extensions
{
    public static class StreamExtension
    {
        public static byte[] ToByteArray(this System.IO.Stream stream) 
        {
            stream.Seek(0, SeekOrigin.Begin);

            byte[] buffer = new byte[stream.Length];
            for (long index = 0; index < buffer.Length; index++)
                buffer[index] = (byte)stream.ReadByte();

            return buffer;
        }
    }
}
