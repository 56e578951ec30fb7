/*
 * Checks two data readers. The LZMA decoder must recover 5000 patterned bytes, from a file and
 * from bytes in memory, whether they were compressed with knownSize true or false. The
 * force-update address table must map an SDK name to its URL.
 */
using System.IO;
using System.Linq;
using System.Text;
using SevenZip;
using Xunit;

namespace Tests
{
    public class DataRulesTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SevenZipToolDecodesStreamsOfKnownAndUnknownSize(bool knownSize)
        {
            // i*7%251 keeps every value below 251, so each fits a byte; for example, i=40 gives
            // 280%251=29.
            byte[] data = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7 % 251)).ToArray();
            string packed = Path.GetTempFileName(), plain = Path.GetTempFileName();
            File.WriteAllBytes(packed, Lzma.Compress(data, knownSize));

            SevenZipTool.DecompressFileLZMA(packed, plain);
            Assert.Equal(data, File.ReadAllBytes(plain));

            // The same output file is rewritten, so this check reads only the stream decode's
            // result.
            SevenZipTool.DecompressStreamLZMA(Lzma.Compress(data, knownSize), plain);
            Assert.Equal(data, File.ReadAllBytes(plain));
        }

        [Fact]
        public void ForceUpdateAddressesGiveTheUrlOfAListedSdkOnly()
        {
            // One line per SDK: the name, a tab, then the URL.
            var table = new AndroidForceUpdateAddressPropertyMgr(new MemoryStream(Encoding.UTF8.GetBytes(
                "OtherSdk\thttp://127.0.0.1/other.apk\nStandInSdk\thttp://127.0.0.1/game.apk\n")));

            Assert.Equal("http://127.0.0.1/game.apk", table.GetURL("StandInSdk"));
            Assert.Null(table.GetURL("UnlistedSdk"));
        }
    }
}
