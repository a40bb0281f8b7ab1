/*
 * Plain field holder with no behavior for two regions, main and package, each with a position,
 * length, CRC-32 value and validity flag, plus a tag position and length.
 */
using System.IO.Compression;
using System.Windows;

namespace Dorvilia.Pack
{
    public class PackInformation
    {
        /// <summary>
        /// value 0: is main content
        /// </summary>
        public int mainPostion;
        public int mainLength;
        public uint mainCrc32Value;
        public bool mainValid;

        public long tagPosition;
        public int tagLength;

        //value 1: is package content
        public long PackagePositon;
        public int packageLength;
        public uint packageCrc32Value;
        public bool packageVaild;
    }
}
