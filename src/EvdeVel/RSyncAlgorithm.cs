/*
 * Builds and applies rsync-style binary diffs. GenerateDiff cuts the old (target) file into
 * CHUNKSIZE blocks and indexes them by a 16-bit key from a simple checksum, with MD5 to confirm a
 * match. It then slides a window over the new (source) file and records either a reference to a
 * matching old block or a literal byte range, written after a string header. ApplyDiff replays
 * those records against the old file to rebuild the new one. The directory entry points count
 * files for progress and walk the tree level by level, using static progress state shared by every
 * run in the process.
 */
using EvdeVel.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace EvdeVel
{
    /// <summary>
    /// Carries a percentage and a path; the final event of a directory run uses 100 and puts
    /// "done:&lt;seconds&gt;" in WorkingFileName.
    /// </summary>
    public class RsyncProgressEventArgs : EventArgs
    {
        public RsyncProgressEventArgs(int progress, string workFileName)
        {
            Progress = progress;
            WorkingFileName = workFileName;
        }
        public int Progress { get; set; }

        public string WorkingFileName { get; set; }
    }

    public class RSyncAlgorithm
    {
        /// <summary>
        /// Static, so every subscriber hears every run; it is raised with a null sender.
        /// </summary>
        public static event EventHandler<RsyncProgressEventArgs> RsyncProgressChanged;
        /// <summary>
        /// Incremented once per file handled by GenerateDiffs or ApplyDiffs and divided by
        /// TotalFileCount to get the percentage.
        /// </summary>
        private static int finished = 0;
        private static int TotalFileCount { get; set; }
        private static void IncCurrentFileCount()
        {
            finished++;
        }
        private static int Finished
        {
            get { return finished; }
        }

        static RSyncAlgorithm()
        {
            CHUNKSIZE = 1024;
        }

        /// <summary>
        /// Must be the same value when a diff is generated and when it is applied, because
        /// ApplyDiff turns a block index into a byte offset as index × CHUNKSIZE.
        /// </summary>
        public static int CHUNKSIZE { get; set; }

        /// <summary>
        /// Written with BinaryWriter.Write(string), so it is length-prefixed; ApplyDiff rejects any
        /// file whose first string differs.
        /// </summary>
        private const string FILE_HEADER_MARKER = "PELROBEX";
        // diff file list saved here
        private const string NEW_FILE_LIST_FILE_NAME = "new.txt";
        // the diff extension
        private const string DIFF_FILE_EXTENSION = ".diff";
        // the new file extension
        private const string NEW_FILE_EXTENSION = ".new";

        public static async Task GenerateDiffInDirectory(string sourceDir, string targetDir, string diffDir, CancellationToken cancellationToken)
        {
            // Milliseconds since the Unix epoch, used only to report elapsed whole seconds.
            double startMilliSeconds = DateTime.Now.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;

            // A missing source or target directory, or a diff directory that cannot be created,
            // ends the run without any progress event.
            if (!Directory.Exists(sourceDir) || !Directory.Exists(targetDir))
            {
                return;
            }

            if (!Directory.Exists(diffDir))
            {
                var di = Directory.CreateDirectory(diffDir);
                if (!di.Exists)
                {
                    return;
                }
            }

            var sourceFiles = Directory.EnumerateFiles(sourceDir, "*.*", SearchOption.AllDirectories);
            // Counted recursively over all subdirectories, to serve as the divisor for the
            // percentage while GenerateDiffs works one level at a time.
            TotalFileCount = sourceFiles.Count();

            await GenerateDiffs(sourceDir, targetDir, diffDir, cancellationToken);

            double endMilliSeconds = DateTime.Now.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;

            // The cast applies to the difference before the integer division, so 2599.7 ms becomes
            // 2599 and then 2 seconds.
            int doneSeconds = (int)(endMilliSeconds - startMilliSeconds) / 1000;

            RsyncProgressChanged?.Invoke(null, new RsyncProgressEventArgs(100, string.Format("done:{0}", doneSeconds)));
        }

        public static async Task ApplyDiffInDirectory(string targetDir, string diffDir, string newDir, CancellationToken cancellationToken)
        {
            double startMilliSeconds = DateTime.Now.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;

            if (!Directory.Exists(targetDir) || !Directory.Exists(diffDir))
            {
                return;
            }

            if (!Directory.Exists(newDir))
            {
                var di = Directory.CreateDirectory(newDir);
                if (!di.Exists)
                {
                    return;
                }
            }

            var targetFiles = Directory.EnumerateFiles(targetDir, "*.*", SearchOption.AllDirectories);
            // The divisor here is the number of files in the target tree, while ApplyDiffs counts
            // the files it finds in the diff tree.
            TotalFileCount = targetFiles.Count();

            await ApplyDiffs(targetDir, diffDir, newDir, cancellationToken);

            double endMilliSeconds = DateTime.Now.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;

            int doneSeconds = (int)(endMilliSeconds - startMilliSeconds) / 1000;

            RsyncProgressChanged?.Invoke(null, new RsyncProgressEventArgs(100, string.Format("done:{0}", doneSeconds)));
        }

        public static async Task GenerateDiff(string sourceFileName, string targetFileName, string diffFileName, CancellationToken cancellationToken)
        {
            // Check for cancellation
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // If the target file is missing the list is empty, every bucket stays null, and
                // the whole source becomes one literal range.
                var checkDataList = await GenerateCheckData(targetFileName, cancellationToken);

                var hashTable = SortCheckDataInHashTable(checkDataList);

                FileStream sourceFs = new FileStream(sourceFileName, FileMode.Open, FileAccess.Read, FileShare.Read);

                var sourceBuffer = await ReadFileAllBytes(sourceFs, cancellationToken);

                sourceFs.Close();

                List<DiffInfo> diffInfoList = new List<DiffInfo>();

                // copyOffset is the start of the window being tested, needCopyEndOffset is the
                // start of the pending unmatched range, and isNotMatchRange is true right after a
                // match.
                int copyOffset = 0, needCopyEndOffset = 0, blockSize = CHUNKSIZE;
                bool result = false, isNotMatchRange = false, isLastBlock = false;

                // start to calculate while reach end of file
                do
                {
                    result = false;

                    // end of file, need to reset block size
                    if (copyOffset + CHUNKSIZE >= sourceBuffer.Length)
                    {
                        blockSize = sourceBuffer.Length - copyOffset;
                        isLastBlock = true;
                    }

                    // Happens only for an empty source; the loop exits with result false and a
                    // zero-length literal is recorded below.
                    if (blockSize == 0)
                    {
                        break;
                    }

                    // calculate the check sum and hash of current block
                    int rollingCheckSum = CalculateRollingCheckSum(sourceBuffer, copyOffset, blockSize);
                    ushort hashKey = Get16BitHash(rollingCheckSum);

                    // check if block match in check data (in old file)
                    if (hashTable[hashKey] != null)
                    {
                        foreach (var checkData in hashTable[hashKey])
                        {
                            // first, the check sum must be matched
                            if (checkData.RollingCheckSum == rollingCheckSum)
                            {
                                // second, the hash is matched too
                                var fullHash = CalculateFullHash(sourceBuffer, copyOffset, blockSize);
                                if (fullHash.SequenceEqual(checkData.Hash))
                                {
                                    result = true;

                                    // if this block is matched, then backup the before block (not matched)
                                    if (!isNotMatchRange && copyOffset > needCopyEndOffset)
                                    {
                                        DiffInfo di = new DiffInfo(needCopyEndOffset, copyOffset - needCopyEndOffset);
                                        diffInfoList.Add(di);
                                    }

                                    // move the copy offset to next (block size)
                                    copyOffset += blockSize;
                                    // reset the end offset
                                    isNotMatchRange = result;

                                    var info = new DiffInfo(checkData.BlockSequence);
                                    diffInfoList.Add(info);

                                    break;
                                }
                            }
                        }
                    }

                    // if doesn't match
                    if (!result)
                    {
                        // The first mismatch after a match opens a new literal range here; at the
                        // very start needCopyEndOffset is already 0.
                        if (isNotMatchRange)
                        {
                            needCopyEndOffset = copyOffset;
                        }

                        // not last block, move to next offset
                        if (!isLastBlock)
                        {
                            // move the copy offset to next byte
                            copyOffset++;
                        }

                        isNotMatchRange = false;
                    }
                }
                while (!isLastBlock);

                // copy not matched trail bytes
                if (!result)
                {
                    DiffInfo di = new DiffInfo(needCopyEndOffset, copyOffset + blockSize - needCopyEndOffset);
                    diffInfoList.Add(di);
                }

                // start to generate diff file
                using (var diffFs = new FileStream(diffFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                using (BinaryWriter binaryWriter = new BinaryWriter(diffFs))
                {
                    // The records follow in list order, which is the order ApplyDiff writes bytes
                    // out; every integer is a 4-byte little-endian value.
                    binaryWriter.Write(FILE_HEADER_MARKER);
                    foreach (var diffInfo in diffInfoList)
                    {
                        if (diffInfo.Match)
                        {
                            // indicate is matched
                            binaryWriter.Write(1);
                            // write block sequence
                            binaryWriter.Write(diffInfo.BlockIndex);
                        }
                        else
                        {
                            // not matched
                            binaryWriter.Write(0);
                            // write the diff offset
                            binaryWriter.Write(diffInfo.DiffOffset);
                            // write the diff length
                            binaryWriter.Write(diffInfo.DiffLength);
                            // write the diff data
                            binaryWriter.Write(sourceBuffer, diffInfo.DiffOffset, diffInfo.DiffLength);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is shown in a message box and rethrown, so GenerateDiffs abandons the
                // rest of the walk.
                MessageBox.Show(ex.Message);
                throw;
            }
        }

        public static async Task ApplyDiff(string targetFileName, string diffFileName, string newFileName, CancellationToken cancellationToken)
        {
            // Check for cancellation
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // read source file into byte array
                FileStream targetFs = new FileStream(targetFileName, FileMode.Open, FileAccess.Read, FileShare.Read);

                // The whole old file is held in memory, because block references index straight
                // into it.
                var targetBuffer = await ReadFileAllBytes(targetFs, cancellationToken);

                // read the diff file into byte array
                var diffFs = new FileStream(diffFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                var diffBytes = await ReadFileAllBytes(diffFs, cancellationToken);

                // create the stream; it grows when matched blocks repeat past this size
                MemoryStream newStream = new MemoryStream((int)(targetFs.Length + diffFs.Length));

                long newStreamLength = 0;
                using (BinaryWriter newStreamWriter = new BinaryWriter(newStream))
                {
                    // read the diff file
                    MemoryStream diffStream = new MemoryStream(diffBytes);
                    using (BinaryReader diffStreamReader = new BinaryReader(diffStream))
                    {
                        // The header must equal the marker or the whole file is rejected. The
                        // exception is logged below and passed on.
                        var header = diffStreamReader.ReadString();
                        if (!string.Equals(header, FILE_HEADER_MARKER))
                        {
                            throw new Exception("invalid diff file");
                        }

                        int matched, blockIndex, rangeStart, rangeLength, remainBytes;

                        while (true)
                        {
                            matched = diffStreamReader.ReadInt32();
                            // matched with target file
                            if (matched == 1)
                            {
                                blockIndex = diffStreamReader.ReadInt32();
                                // Example: for a 2500-byte target, index 2 starts at 2048, only
                                // 452 bytes remain, so 452 bytes are copied.
                                rangeStart = blockIndex * CHUNKSIZE;
                                rangeLength = CHUNKSIZE;
                                remainBytes = (int)targetFs.Length - rangeStart;
                                // last block
                                if (remainBytes < CHUNKSIZE)
                                {
                                    rangeLength = remainBytes;
                                }
                                // write the range in target file
                                newStreamWriter.Write(targetBuffer, rangeStart, rangeLength);
                                newStreamLength += rangeLength;
                            }
                            // not match, just write incremental data
                            else if (matched == 0)
                            {
                                // can just skip offset
                                var offset = diffStreamReader.ReadInt32();
                                // data length
                                var length = diffStreamReader.ReadInt32();

                                // write incremental data
                                newStreamWriter.Write(diffBytes, (int)diffStreamReader.BaseStream.Position, length);
                                newStreamLength += length;
                                // move the position
                                diffStreamReader.BaseStream.Position += length;
                            }
                            else
                            {
                                // end of file
                                break;
                            }

                            // Normal termination: after the last record the reader sits exactly at
                            // the end; a flag other than 0 or 1 also stops the loop.
                            if (diffStreamReader.BaseStream.Position == diffStreamReader.BaseStream.Length)
                            {
                                break;
                            }
                        }
                    }

                    // Done inside the writer's using block, because disposing the BinaryWriter
                    // closes newStream. GetBuffer returns the full capacity, so only
                    // newStreamLength bytes are written.
                    FileStream newFs = new FileStream(newFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                    await newFs.WriteAsync(newStream.GetBuffer(), 0, (int)newStreamLength);
                    newFs.Close();
                }

                diffFs.Close();
                targetFs.Close();
            }
            catch(Exception ex)
            {
                NativeMethods.OutputDebugStringA("ApplyDiff error.");
                NativeMethods.OutputDebugStringA(ex.Message);
                // The error is reported to debug output and the log and then rethrown, so
                // ApplyDiffs stops.
                Logger.LogException(ex);
                throw;
            }
        }

        private static async Task GenerateDiffs(string sourceDir, string targetDir, string diffDir, CancellationToken cancellationToken)
        {
            // create the diff dir
            if (!Directory.Exists(diffDir))
            {
                Directory.CreateDirectory(diffDir);
            }

            try
            {
                // Only files directly in this directory; subdirectories are handled by recursion
                // below.
                var sourceFiles = Directory.GetFiles(sourceDir);
                foreach (var sourceFile in sourceFiles)
                {
                    var sourceName = Path.GetFileName(sourceFile);
                    var targetFile = Path.Combine(targetDir, sourceName);

                    // Raised before the file is processed, for example 3 of 8 finished gives 37.5,
                    // truncated to 37.
                    int percent = (int)((float)Finished * 100 / TotalFileCount);

                    RsyncProgressChanged?.Invoke(null, new RsyncProgressEventArgs(percent, sourceFile));
                    // there is no file in target dir, just copy the new file
                    if (!File.Exists(targetFile))
                    {
                        // If the target has no such file, the source is copied whole with ".new"
                        // appended, for example "a.dll" becomes "a.dll.new"; ApplyDiffs strips
                        // that suffix again.
                        string diffFileName = (Path.Combine(diffDir, sourceName) + NEW_FILE_EXTENSION);
                        File.Copy(sourceFile, diffFileName, true);
                        IncCurrentFileCount();
                    }
                    // generate the diff
                    else
                    {
                        // For example "a.dll" becomes "a.dll.diff"; ApplyDiffs drops only the last
                        // extension to find the target name.
                        var diffFileName = sourceName + DIFF_FILE_EXTENSION;
                        var diffFileFullPathName = Path.Combine(diffDir, diffFileName);
                        await GenerateDiff(sourceFile, targetFile, diffFileFullPathName, cancellationToken);

                        IncCurrentFileCount();
                    }
                }

                var sourceSubDirs = Directory.GetDirectories(sourceDir);
                foreach (var sourceSubDir in sourceSubDirs)
                {
                    // The relative path is found by removing the parent path and the leading
                    // backslash, for example "C:\src\bin" under "C:\src" gives "bin".
                    var diffSubDir = sourceSubDir.Replace(sourceDir, string.Empty);
                    diffSubDir = diffSubDir.TrimStart('\\');

                    // sourceSubFullPath holds the matching path under targetDir and is passed as
                    // the target of the recursive call.
                    var sourceSubFullPath = Path.Combine(targetDir, diffSubDir);
                    var diffSubFullPath = Path.Combine(diffDir, diffSubDir);

                    await GenerateDiffs(sourceSubDir, sourceSubFullPath, diffSubFullPath, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                // The message is written again at each recursion level as the exception unwinds.
                Utility.WriteConsole(ex.Message);
                throw;
            }
        }

        private static async Task ApplyDiffs(string targetDir, string diffDir, string newDir, CancellationToken cancellationToken)
        {
            try
            {
                // first apply diff file
                // create the new dir
                if (!Directory.Exists(newDir))
                {
                    Directory.CreateDirectory(newDir);
                }

                var diffFiles = Directory.GetFiles(diffDir);
                foreach (var diffFile in diffFiles)
                {
                    var diffName = Path.GetFileName(diffFile);
                    var diffFileNameOnly = Path.GetFileNameWithoutExtension(diffName);

                    string targetFileName, newFileName, diffFileName;

                    // new file doesn't exist in target dir, just move
                    if (diffFile.EndsWith(NEW_FILE_EXTENSION))
                    {
                        newFileName = Path.Combine(newDir, diffFileNameOnly);
                        File.Copy(diffFile, newFileName, true);
                        IncCurrentFileCount();
                    }
                    // apply the diff
                    else
                    {
                        // GetFileNameWithoutExtension drops ".diff", so "a.dll.diff" gives "a.dll"
                        // both for the old file to read and for the output name.
                        diffFileName = targetFileName = diffFileNameOnly;

                        var targetFileFullPathName = Path.Combine(targetDir, targetFileName);
                        newFileName = Path.Combine(newDir, diffFileName);

                        // Progress is raised only before diffs are applied, not for ".new" copies.
                        int percent = (int)((float)Finished * 100 / TotalFileCount);

                        RsyncProgressChanged?.Invoke(null, new RsyncProgressEventArgs(percent, targetFileFullPathName));

                        await ApplyDiff(targetFileFullPathName, diffFile, newFileName, cancellationToken);

                        IncCurrentFileCount();
                    }
                }

                var diffSubDirs = Directory.GetDirectories(diffDir);
                foreach (var diffSubDir in diffSubDirs)
                {
                    // The walk follows the diff tree, so a subdirectory that exists only in the
                    // target tree is not visited.
                    var subDir = diffSubDir.Replace(diffDir, string.Empty);
                    subDir = subDir.TrimStart('\\');

                    var sourceSubFullPath = Path.Combine(targetDir, subDir);
                    var newSubFullPath = Path.Combine(newDir, subDir);

                    await ApplyDiffs(sourceSubFullPath, diffSubDir, newSubFullPath, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                Utility.WriteConsole(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Cuts the file into consecutive blocks numbered from 0, for example 2500 bytes give 1024,
        /// 1024 and 452 bytes with sequences 0, 1 and 2. A missing file gives an empty list.
        /// </summary>
        private static async Task<IList<CheckData>> GenerateCheckData(string fileName, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            IList<CheckData> checkDataList = new List<CheckData>();

            if (!File.Exists(fileName))
            {
                return checkDataList;
            }

            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                int checkSum;
                byte[] hash;

                var buffer = await ReadFileAllBytes(fs, cancellationToken);

                int copyOffset = 0, blockSize = CHUNKSIZE;

                int blockSequence = 0;
                // start reading file and calculate check data
                do
                {
                    // end of file, need to reset block size
                    if (copyOffset + CHUNKSIZE > buffer.Length)
                    {
                        blockSize = buffer.Length - copyOffset;
                    }

                    // calculate the check sum and hash of current block
                    CalculateCheckData(buffer, copyOffset, blockSize, out checkSum, out hash);

                    checkDataList.Add(new CheckData(checkSum, hash, blockSequence));

                    // move to next block
                    copyOffset += blockSize;
                    blockSequence++;

                }
                while (copyOffset < buffer.Length);
            }

            return checkDataList;
        }

        private static async Task<byte[]> ReadFileAllBytes(FileStream fs, CancellationToken cancellationToken)
        {
            // build the array, assume array size is enough
            var fileLength = fs.Length;
            if (fileLength > int.MaxValue)
            {
                throw new Exception("file is too large");
            }

            byte[] buffer = new byte[fileLength];
            if (buffer == null)
            {
                throw new Exception("out of memory");
            }

            // A single read is made; if it returns fewer bytes than the length, an exception is
            // thrown instead of reading again.
            int bytesRead = await fs.ReadAsync(buffer, 0, (int)fileLength, cancellationToken);

            if (bytesRead != fileLength)
            {
                throw new Exception("read source file error");
            }

            return buffer;
        }

        private static List<CheckData>[] SortCheckDataInHashTable(IList<CheckData> checkDataList)
        {
            // One slot for each of the 65536 possible 16-bit keys; unused slots stay null, which
            // GenerateDiff tests before looking inside.
            List<CheckData>[] hashTable = new List<CheckData>[65536];
            foreach (var checkData in checkDataList)
            {
                int hashKey = Get16BitHash(checkData.RollingCheckSum);
                if (hashTable[hashKey] == null)
                {
                    var list = new List<CheckData>();
                    list.Add(checkData);
                    hashTable[hashKey] = list;
                }
                else
                {
                    hashTable[hashKey].Add(checkData);
                }
            }

            return hashTable;
        }

        private static void CalculateCheckData(byte[] buffer, int offset, int count, out int checkSum, out byte[] hash)
        {
            checkSum = CalculateRollingCheckSum(buffer, offset, count);

            // A new MD5 instance is created on each call.
            MD5 md5 = MD5.Create();
            hash = md5.ComputeHash(buffer, offset, count);
        }

        private static byte[] CalculateFullHash(byte[] buffer, int offset, int count)
        {
            MD5 md5 = MD5.Create();
            return md5.ComputeHash(buffer, offset, count);
        }

        /// <summary>
        /// Returns a + b, for example bytes {1,2,3} give a = 1, 3, 6 and b = 1, 4, 10, so 16. For
        /// 1024 bytes of 255, b reaches 255×1024×1025/2 = 133,824,000, within int range.
        /// </summary>
        private static int CalculateRollingCheckSum(byte[] buffer, int offset, int count)
        {
            int a, b;
            CalculateRollingCheckSum(buffer, offset, count, out a, out b);
            return a +b;
        }

        private static void CalculateRollingCheckSum(byte[] buffer, int offset, int count, out int a, out int b)
        {
            a = 0;
            b = 0;

            for (int i = offset; i < offset + count; ++i)
            {
                a += buffer[i];
                b += a;
            }
        }

        /// <summary>
        /// Slides a full CHUNKSIZE window by one byte. If CHUNKSIZE were 3, {1,2,3} gives a = 6 and
        /// b = 10, and moving to {2,3,4} gives a = 6−1+4 = 9 and b = 10−3×1+9 = 16, the same as
        /// computing it directly.
        /// </summary>
        private static void CalculateNextRollingCheckSum(int prevA, int prevB, byte prev, byte next, out int a, out int b)
        {
            a = prevA;
            b = prevB;

            a -= prev;
            a += next;
            b -= CHUNKSIZE * prev;
            b += a;
        }

        private static UInt16 Get16BitHash(int n)
        {
            // Int32.GetHashCode returns the value itself, so the key is the low 16 bits, for
            // example 0x12345 gives 0x2345.
            return (UInt16)(n.GetHashCode() & 0xFFFF);
        }
    }

    /// <summary>
    /// One entry per old-file block: the checksum chooses the bucket, the MD5 hash confirms a
    /// match, and the sequence is written as the block index.
    /// </summary>
    struct CheckData
    {
        public CheckData(int rollingCheckSum, byte[] hash, int blockSequence)
        {
            m_rollingCheckSum = rollingCheckSum;
            Hash = hash;
            BlockSequence = blockSequence;
        }

        private int m_rollingCheckSum;
        public int RollingCheckSum
        {
            get { return m_rollingCheckSum; }
            set { m_rollingCheckSum = value; }
        }
        public byte[] Hash;
        public int BlockSequence;
    }

    /// <summary>
    /// Either a reference to a whole old-file block or a literal range of the source buffer; the
    /// list order is the output order.
    /// </summary>
    public struct DiffInfo
    {
        /// <summary>
        /// Match with target block index
        /// </summary>
        /// <param name="blockIndex"></param>
        public DiffInfo(int blockIndex)
        {
            Match = true;
            BlockIndex = blockIndex;
            DiffOffset = DiffLength = 0;
        }

        /// <summary>
        ///  Does not match, has the incremental data
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        public DiffInfo(int offset, int length)
        {
            Match = false;
            BlockIndex = 0;
            DiffOffset = offset;
            DiffLength = length;
        }
        public bool Match;
        public int BlockIndex;
        public int DiffOffset;
        public int DiffLength;
    }
}
