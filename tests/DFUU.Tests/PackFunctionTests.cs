/*
 * Tests three pieces that packing and unpacking rely on: the running CRC-32, the search for the
 * tag that marks the package inside an exe, and Unzip's refusal of an entry that would land
 * outside its folder.
 */
using Dorvilia.Pack;
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

namespace DFUU.Tests
{
    public class PackFunctionTests
    {
        [Fact]
        public void Crc32IsTheStandardChecksumOfAllAddedData()
        {
            var whole = new Crc32();
            whole.AddData(Encoding.ASCII.GetBytes("123456789"));
            var parts = new Crc32();
            parts.AddData(Encoding.ASCII.GetBytes("1234"));
            parts.AddData(Encoding.ASCII.GetBytes("56789"));

            // 0xCBF43926 is the standard CRC-32 check value for the ASCII text 123456789.
            Assert.Equal(0xCBF43926u, whole.Crc32Value);
            // Two AddData calls must give the same value as one, because _crc carries over from
            // call to call.
            Assert.Equal(whole.Crc32Value, parts.Crc32Value);
        }

        /// <summary>
        /// In the second case a partial "&lt;DOR" comes first, so the search must not skip past the
        /// real tag, which starts at 7. In the third case the tag is cut short, so the result is
        /// -1.
        /// </summary>
        [Theory]
        [InlineData("<DORVILIA>package", 0)]
        [InlineData("exe<DOR<DORVILIA>package", 7)]
        [InlineData("exe<DORVILI", -1)]
        public void FindPatternPositionFindsTheTag(string content, long position)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(content)))
            {
                Assert.Equal(position, PackFunction.FindPatternPosition(stream, Encoding.UTF8.GetBytes("<DORVILIA>")));
            }
        }

        [Fact]
        public void UnzipRefusesAnEntryOutsideItsFolder()
        {
            // The archive is created with leaveOpen true, so package stays readable after the
            // archive is disposed and has written its entries.
            var package = new MemoryStream();
            using (var archive = new ZipArchive(package, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(archive.CreateEntry("../outside.txt").Open()))
            {
                writer.Write("outside");
            }
            var packFunction = new PackFunction();

            Assert.False(packFunction.Unzip(package.ToArray(), false));
            Assert.Contains("outside the destination directory", packFunction.GetExceptionMessage());
        }
    }
}
