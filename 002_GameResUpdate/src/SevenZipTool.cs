/*
 * Decompresses .lzma data from a byte array or from a file through SharpCompress's LzmaStream. The
 * output file is created, or overwritten if it exists. Both entry points share one header parser.
 */
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip
{
    //.lzma流: 5字节属性 8字节小端解压后大小(-1为未知) 然后是压缩数据
    public class SevenZipTool
    {
        public static void DecompressStreamLZMA(byte[] data, string outFile)
        {
            DecompressLZMA(new MemoryStream(data), outFile);
        }

        public static void DecompressFileLZMA(string inFile, string outFile)
        {
            using (FileStream input = File.OpenRead(inFile))
            {
                DecompressLZMA(input, outFile);
            }
        }

        private static void DecompressLZMA(Stream input, string outFile)
        {
            byte[] properties = new byte[5];
            input.Read(properties, 0, properties.Length);
            byte[] size = new byte[8];
            input.Read(size, 0, size.Length);
            long outSize = BitConverter.ToInt64(size, 0);

            // The compressed length is everything after the 13-byte header. Computing it needs
            // Length and Position, so the input must be seekable, which MemoryStream and
            // FileStream both are.
            using (LzmaStream lzma = new LzmaStream(properties, input, input.Length - input.Position, outSize))
            using (FileStream output = new FileStream(outFile, FileMode.Create))
            {
                lzma.CopyTo(output);
            }
        }
    }
}
