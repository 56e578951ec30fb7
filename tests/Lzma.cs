/*
 * Packs bytes into the .lzma layout: five property bytes, an eight-byte size, then the encoded
 * stream.
 */
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace Tests
{
    // Writes .lzma streams as the update server holds them.
    static class Lzma
    {
        public static byte[] Compress(byte[] data, bool knownSize = false)
        {
            MemoryStream packed = new MemoryStream();
            LzmaStream encoder = new LzmaStream(new LzmaEncoderProperties(!knownSize), false, packed);
            encoder.Write(data, 0, data.Length);
            encoder.Close();
            MemoryStream file = new MemoryStream();
            file.Write(encoder.Properties, 0, 5);
            // When knownSize is false the size field is -1 and the encoder writes an end marker,
            // so a reader finds the end without a length.
            file.Write(BitConverter.GetBytes(knownSize ? data.Length : -1L), 0, 8);
            packed.WriteTo(file);
            return file.ToArray();
        }
    }
}
