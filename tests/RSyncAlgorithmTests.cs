using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace EvdeVel.Tests
{
    /// <summary>
    /// Diffs of a folder against an older copy of it, applied back into a new folder.
    /// </summary>
    public class RSyncAlgorithmTests
    {
        [Fact]
        public async Task DiffAppliedTwiceRebuildsTheNewFolder()
        {
            string root = TestFolder.Create();
            string source = Directory.CreateDirectory(Path.Combine(root, "source")).FullName;
            string target = Directory.CreateDirectory(Path.Combine(root, "target")).FullName;
            string diff = Path.Combine(root, "diff");
            string output = Path.Combine(root, "new");
            byte[] block = Enumerable.Range(0, RSyncAlgorithm.CHUNKSIZE).Select(i => (byte)(i * 7 + i / 13)).ToArray();
            File.WriteAllBytes(Path.Combine(target, "client.dll"), block);
            // The new file repeats the old block, so it is far longer than the old file and the diff.
            byte[] repeated = Enumerable.Repeat(block, 10).SelectMany(b => b).ToArray();
            File.WriteAllBytes(Path.Combine(source, "client.dll"), repeated);
            File.WriteAllText(Path.Combine(source, "added.txt"), "added");

            await RSyncAlgorithm.GenerateDiffInDirectory(source, target, diff, CancellationToken.None);
            await RSyncAlgorithm.GenerateDiffInDirectory(source, target, diff, CancellationToken.None);
            await RSyncAlgorithm.ApplyDiffInDirectory(target, diff, output, CancellationToken.None);
            await RSyncAlgorithm.ApplyDiffInDirectory(target, diff, output, CancellationToken.None);

            Assert.Equal(repeated, File.ReadAllBytes(Path.Combine(output, "client.dll")));
            Assert.Equal("added", File.ReadAllText(Path.Combine(output, "added.txt")));

            // A corrupt diff fails the run instead of reporting it done without the file.
            File.WriteAllText(Path.Combine(diff, "client.dll.diff"), "corrupt");
            File.Delete(Path.Combine(output, "client.dll"));
            await Assert.ThrowsAnyAsync<Exception>(() => RSyncAlgorithm.ApplyDiffInDirectory(target, diff, output, CancellationToken.None));
        }
    }
}
