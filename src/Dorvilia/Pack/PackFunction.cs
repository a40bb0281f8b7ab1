/*
 * Builds and reads packages made of an executable with a zip appended to it. Zip compresses a
 * folder holding the two required files into package.zip and records that path in zipPath; Pack
 * then appends the tag, the tool's own length and CRC32, the zip's length and CRC32, and the zip
 * bytes to the tool file, and deletes zipPath. On the reading side, GetMetaDataInformation finds
 * the tag in the entry assembly's file, fills packInformation and checks both CRCs, and UnPack()
 * reuses those offsets to extract. UnPack(string, bool) does both steps on a named file.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Dorvilia.Pack
{
    /// <summary>
    /// Instances carry state between calls: zipPath from Zip to Pack, and packInformation plus the
    /// executable path from GetMetaDataInformation to UnPack(), so each of these sequences must run
    /// on one instance.
    /// </summary>
    public class PackFunction
    {
        #region OperationPath

        /// <summary>
        /// Folder path that store Qip format.
        /// </summary>
        /// <returns></returns>
        public string GetPackDirectory()
        {
            var FolderPath = Path.Combine(Environment.CurrentDirectory, _packDirectory);

            return FolderPath;
        }

        /// <summary>
        /// Folder path that store all tool inside.
        /// </summary>
        /// <returns></returns>
        public string GetUnPackDirectory()
        {
            var FolderPath = Path.Combine(Environment.CurrentDirectory, _unPackDirectory);

            return FolderPath;
        }

        /// <summary>
        /// Get exception message.
        /// </summary>
        /// <returns></returns>
        public string GetExceptionMessage()
        {
            return _exceptionMessage;
        }

        #endregion
        #region Pack

        /// <summary>
        /// Copy file to Qip package - reference Folder.
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="destinationPath"></param>
        /// <returns></returns>
        public bool CopyToPack(string sourcePath, string destinationPath)
        {
            // File.Copy without overwrite throws IOException when destinationPath already exists,
            // so false comes back only when the copy raises nothing yet the file is absent.
            File.Copy(sourcePath, destinationPath);

            if (File.Exists(destinationPath))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Produce a Qip format
        /// </summary>
        /// <param name="toolName"></param>
        /// <param name="packageName"></param>
        public void Pack(string toolName, string packageName)
        {
            var crc32OfSelf = new Crc32();
            var crc32OfPackage = new Crc32();

            // Opened for read and write because the same stream is first read whole and then
            // appended to.
            using (var bw = new BinaryWriter(File.Open(toolName, FileMode.Open, FileAccess.ReadWrite)))
            using (var ms = new MemoryStream())
            {
                // CopyTo leaves the position at the end, so the writes below append after the
                // original bytes rather than overwriting them.
                bw.BaseStream.CopyTo(ms);
                var selfBytes = ms.ToArray();
                crc32OfSelf.AddData(selfBytes);

                // Taken before any write, so this is the original size; readers read exactly this
                // many bytes from offset 0 to recheck crc32OfSelf.
                long selfLength = bw.BaseStream.Length;

                bw.Write(Encoding.UTF8.GetBytes(_tag));
                bw.Write((int)selfLength);
                bw.Write(crc32OfSelf.Crc32Value);

                var package = File.ReadAllBytes(packageName);
                crc32OfPackage.AddData(package);
                // After the tag the header is length, CRC, length, CRC, in the order the readers
                // parse it with ReadInt32, ReadUInt32, ReadInt32, ReadUInt32.
                bw.Write(package.Length);
                bw.Write(crc32OfPackage.Crc32Value);
                bw.Write(package);
            }

            // Deletes the intermediate zip recorded by the last Zip call, not packageName, so
            // running Pack after Zip leaves no package.zip behind.
            if (File.Exists(zipPath))
            {
                File.Delete(zipPath);
            }
        }

        /// <summary>
        /// Two settings are required:
        /// 1. remove zip package first.
        /// 2. Compress if both files exist and the capacity greater than the minimum.
        /// </summary>
        /// <param name="Folder"></param>
        /// <returns></returns>
        public bool Zip(string Folder)
        {
            bool result = false;

            // Kept in the zipPath property so that a later Pack call can delete this file.
            zipPath = Path.Combine(Environment.CurrentDirectory, _packDirectory, _packageZipName);

            string xmlPath = Path.Combine(Folder, _xml);
            string toolPath = Path.Combine(Folder, _interfaceTool);
            string sourcePath = Folder;

            // Delete package with same name first.
            if (File.Exists(zipPath))
            {
                // Removing any older zip first means the existence check at the end reports only
                // what this call produced.
                File.Delete(zipPath);
            }

            // xml file must be exist
            if (File.Exists(xmlPath) && File.Exists(toolPath))
            {
                // Caculate the Folder capcity.
                DirectoryInfo di = new(sourcePath);
                // Counts only files directly in the folder, while CreateFromDirectory also packs
                // subfolders; with _DirectoryMinimum at 0 and a strict comparison, a folder whose
                // top-level files are all empty is not zipped.
                long totalSize = di.EnumerateFiles().Sum(file => file.Length);

                // Capcity must be more than the minimum.
                if (_DirectoryMinimum < totalSize)
                {
                    // Create.
                    ZipFile.CreateFromDirectory(sourcePath, zipPath);
                }
            }

            // Check if package is exist
            if (File.Exists(zipPath))
            {
                result = true;
            }

            return result;
        }

        #endregion
        #region UnPack

        /// <summary>
        /// Get information about package.
        /// </summary>
        /// <returns></returns>
        public bool GetMetaDataInformation()
        {
            bool result = false;
            // Saved for UnPack(), which reopens this same file at the offsets found here.
            _selfExePath = Assembly.GetEntryAssembly().Location;

            var crc32OfSelf = new Crc32();
            var crc32OfPackage = new Crc32();

            using (var br = new BinaryReader(File.OpenRead(_selfExePath)))
            {
                var tagBytes = Encoding.UTF8.GetBytes(_tag);
                // The loop body runs once: the break below exits after the first pass whether or
                // not the tag was found.
                while (true)
                {
                    // Scanning DorviliaSignature from self-executable file
                    packInformation.tagPosition = FindPatternPosition(br.BaseStream, tagBytes);
                    // -1 means no tag, so nothing else is read and the method returns false.
                    if (-1 != packInformation.tagPosition)
                    {
                        // Skips past the tag to the 16-byte header of two Int32 lengths and two
                        // UInt32 CRCs.
                        br.BaseStream.Seek(packInformation.tagPosition + tagBytes.Length, SeekOrigin.Begin);

                        // Get Binary file data
                        packInformation.mainLength = br.ReadInt32();
                        packInformation.mainCrc32Value = br.ReadUInt32();
                        packInformation.packageLength = br.ReadInt32();
                        packInformation.packageCrc32Value = br.ReadUInt32();

                        // The package starts right after the header; for example, a 10-byte tag at
                        // offset 1000 puts the package at 1000 + 10 + 16 = 1026.
                        packInformation.PackagePositon = br.BaseStream.Position;

                        // check main.exe crc
                        br.BaseStream.Seek(0, SeekOrigin.Begin);
                        // The first mainLength bytes are the executable as it was before Pack
                        // appended to it, which is what the stored CRC covers.
                        var selfBytes = br.ReadBytes(packInformation.mainLength);
                        crc32OfSelf.AddData(selfBytes);
                        if (crc32OfSelf.Crc32Value == packInformation.mainCrc32Value)
                        {
                            // Both flags are only ever set to true here, never cleared, and they
                            // do not affect the return value, so callers must check mainValid and
                            // packageVaild themselves.
                            packInformation.mainValid = true;
                        }

                        // check pack.zip crc
                        br.BaseStream.Position = packInformation.PackagePositon;
                        byte[] packageBytes = br.ReadBytes(packInformation.packageLength);
                        crc32OfPackage.AddData(packageBytes);
                        if (crc32OfPackage.Crc32Value == packInformation.packageCrc32Value)
                        {
                            packInformation.packageVaild = true;
                        }

                        // True whenever the tag was found, even if both CRC checks failed.
                        result = true;
                    }

                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// unpack for Dorvilia main
        /// </summary>
        /// <returns></returns>
        public bool UnPack()
        {
            bool result = false;

            // Relies on GetMetaDataInformation having run first on this instance, since that call
            // sets _selfExePath, PackagePositon and packageLength.
            using (var br = new BinaryReader(File.OpenRead(_selfExePath)))
            {
                br.BaseStream.Position = packInformation.PackagePositon;
                byte[] packageBytes = br.ReadBytes(packInformation.packageLength);

                // unzip - default extrat to temp
                if (Unzip(packageBytes, false))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// unpack for interface tools
        /// </summary>
        /// <param name="toolName"></param>
        /// <returns></returns>
        public bool UnPack(string toolName, bool inLocal)
        {
            bool result = false;

            // The local extract folder sits beside the given tool file, and Unzip uses it only
            // when inLocal is true.
            _localPath = Path.Combine(Path.GetDirectoryName(toolName), _unPackDirectory);

            var crc32OfSelf = new Crc32();
            var crc32OfPackage = new Crc32();

            // Same scan and CRC checks as GetMetaDataInformation, but on the named file and
            // followed by extraction in the same pass; _selfExePath is left unchanged.
            using (var br = new BinaryReader(File.OpenRead(toolName)))
            {
                var tagBytes = Encoding.UTF8.GetBytes(_tag);
                while (true)
                {
                    // Scanning DorviliaSignature from self-executable file
                    packInformation.tagPosition = FindPatternPosition(br.BaseStream, tagBytes);
                    if (-1 != packInformation.tagPosition)
                    {
                        // Get Binary file data
                        packInformation.mainLength = br.ReadInt32();
                        packInformation.mainCrc32Value = br.ReadUInt32();
                        packInformation.packageLength = br.ReadInt32();
                        packInformation.packageCrc32Value = br.ReadUInt32();

                        packInformation.PackagePositon = br.BaseStream.Position;

                        // check main.exe crc
                        br.BaseStream.Seek(0, SeekOrigin.Begin);
                        var selfBytes = br.ReadBytes(packInformation.mainLength);
                        crc32OfSelf.AddData(selfBytes);
                        if (crc32OfSelf.Crc32Value == packInformation.mainCrc32Value)
                        {
                            packInformation.mainValid = true;
                        }

                        // check pack.zip crc
                        br.BaseStream.Position = packInformation.PackagePositon;
                        byte[] packageBytes = br.ReadBytes(packInformation.packageLength);
                        crc32OfPackage.AddData(packageBytes);
                        if (crc32OfPackage.Crc32Value == packInformation.packageCrc32Value)
                        {
                            packInformation.packageVaild = true;
                        }

                        // unzip - default extrat to temp
                        if (Unzip(packageBytes, inLocal))
                        {
                            // Extraction is attempted whatever the CRC flags say, and result
                            // reflects only whether Unzip succeeded.
                            result = true;
                        }
                    }

                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Decompression zip file
        /// </summary>
        /// <param name="ZipPackage"></param>
        /// <returns></returns>
        public bool Unzip(string ZipPackage)
        {
            // Decompression
            extractPath = string.Format(@"{0}\{1}", Environment.CurrentDirectory, Guid.NewGuid());
            // Extracts into a new GUID-named folder under the current directory;
            // ExtractToDirectory throws on a bad archive, so false comes only from the folder
            // being missing afterwards.
            ZipFile.ExtractToDirectory(ZipPackage, extractPath);

            if (!Directory.Exists(extractPath))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Decompression
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public bool Unzip(byte[] bytes, bool inLocal)
        {
            bool Pass = false;

            // Local mode reuses one fixed folder and first deletes it recursively so files from an
            // earlier extraction do not remain; temp mode gets a fresh GUID folder on each call.
            if (inLocal)
            {
                // Only UnPack(string, bool) sets _localPath, so local mode depends on that method
                // having run.
                extractPath = _localPath;

                // 사전 확인된 폴더가 있다면, 지워준다.
                if (Directory.Exists(extractPath))
                {
                    Directory.Delete(extractPath, true);
                }
            }
            else
            {
                extractPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            }

            using (var mem = new MemoryStream(bytes))
            using (var archive = new ZipArchive(mem))
            {
                string extractFullPath = Directory.CreateDirectory(extractPath).FullName;
                // Ending the prefix with a separator stops an entry resolving to /out2/x from
                // passing a StartsWith check against /out.
                string basePrefix = extractFullPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
                    ? extractFullPath
                    : extractFullPath + Path.DirectorySeparatorChar;

                try
                {
                    foreach (var entry in archive.Entries)
                    {
                        // GetFullPath resolves .. segments, so an entry named ../x.txt resolves
                        // outside the folder and fails the prefix check below.
                        string destFullPath = Path.GetFullPath(Path.Combine(extractFullPath, entry.FullName));

                        if (!destFullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
                        {
                            // The catch below records this message and returns false; any entries
                            // written before the throw stay on disk.
                            throw new IOException("Extracting zip entry would have resulted in a file outside the destination directory: " + entry.FullName);
                        }

                        // An entry whose name ends in a separator has an empty file name and
                        // stands for a directory.
                        if (Path.GetFileName(destFullPath).Length == 0)
                        {
                            Directory.CreateDirectory(destFullPath);
                        }
                        else
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(destFullPath));

                            using (var fileStream = File.Open(destFullPath, FileMode.Create, FileAccess.Write, FileShare.None))
                            using (var stream = entry.Open())
                                stream.CopyTo(fileStream);
                        }
                    }

                    Pass = true;
                }
                catch (Exception exc)
                {
                    // Kept for GetExceptionMessage; a later successful call does not clear it.
                    _exceptionMessage = exc.ToString();
                    Pass = false;
                }
            }

            return Pass;
        }

        # endregion
        #region Search
        /// <summary>
        /// Find Position for Pattern.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="byteSequence"></param>
        /// <returns></returns>
        public static long FindPatternPosition(Stream stream, byte[] byteSequence)
        {
            if (byteSequence.Length > stream.Length)
                return -1;

            byte[] buffer = new byte[byteSequence.Length];

            // The buffer wraps the caller's stream and is not disposed, so that stream stays open;
            // scanning starts from the stream's current position, and reads through the buffer
            // also advance it.
            BufferedStream bufStream = new(stream, byteSequence.Length);

            // Reads one window of the pattern's length at a time; a match returns the window's
            // start, and a mismatch rewinds so the next window begins PadLeftSequence bytes
            // further on.
            while (bufStream.Read(buffer, 0, byteSequence.Length) == byteSequence.Length)
            {
                // For example, with pattern ABAB and window XABA the shift is 1, the position
                // drops by 4 - 1 = 3, and the next window starts at the first A.
                if (byteSequence.SequenceEqual(buffer))
                    return bufStream.Position - byteSequence.Length;
                else
                    bufStream.Position -= byteSequence.Length - PadLeftSequence(buffer, byteSequence);
            }

            return -1;
        }

        /// <summary>
        /// Get MetaPadLeftSequence
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="seqBytes"></param>
        /// <returns></returns>
        private static int PadLeftSequence(byte[] bytes, byte[] seqBytes)
        {

            // Returns the smallest shift i at which the window's last n bytes equal the pattern's
            // first n, which is the earliest place inside the window where a match could still
            // begin.
            for (int i = 1; i < bytes.Length; i++)
            {
                int n = bytes.Length - i;
                byte[] aux1 = new byte[n];
                byte[] aux2 = new byte[n];
                Array.Copy(bytes, i, aux1, 0, n);
                Array.Copy(seqBytes, aux2, n);
                if (aux1.SequenceEqual(aux2))
                    return i;
            }

            // When no suffix overlaps, the result is the window length, so the caller skips the
            // whole window.
            return bytes.Length < 1 ? 1 : bytes.Length;
        }

        #endregion

        /// <summary>
        /// Set by Zip and read by Pack to delete the intermediate archive.
        /// </summary>
        public string zipPath { get; set; } = "";

        /// <summary>
        /// W and R info.
        /// </summary>
        public PackInformation packInformation = new();

        /// <summary>
        /// Dorvilia signature.
        /// </summary>
        private string _tag = "<DORVILIA>";

        #region private

        /// <summary>
        /// Folder name for Qip format.
        /// </summary>
        private string _packDirectory = "Release_Packed";

        /// <summary>
        /// Qip package - zip file name.
        /// </summary>
        private string _packageZipName { get; set; } = "package.zip";
        /// <summary>
        /// Zip compresses nothing unless this file and the next one both exist directly in the
        /// source folder.
        /// </summary>
        private string _xml { get; set; } = "ProductInfo.xml";
        private string _interfaceTool { get; set; } = "DorviliaInterfaceTool.exe";

        /// <summary>
        /// Qip package - extract folder name.
        /// </summary>
        public string extractPath { get; set; } = "";

        /// <summary>
        /// Iterface tool internal extract path.
        /// </summary>
        private string _localPath { get; set; } = "";

        /// <summary>
        /// Folder name for extract Qip from package.
        /// </summary>
        private string _unPackDirectory = "UnPack_ToolBox";

        /// <summary>
        /// path for this executeble
        /// </summary>
        private string _selfExePath { get; set; } = "";

        /// <summary>
        /// exception message
        /// </summary>
        private string _exceptionMessage { get; set; } = "";

        /// <summary>
        /// Qip file big than.
        /// </summary>
        private int _DirectoryMinimum = 0;

        #endregion
    }
}
