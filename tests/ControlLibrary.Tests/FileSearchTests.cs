/*
 * Tests FileSearch on a temporary tree holding a.pdf, b.txt and sub/C.PDF, which the constructor
 * builds for each test and Dispose deletes recursively. A synchronous IProgress records each
 * reported file's name and can run a callback on each report, so a test can act from inside a
 * running search. The cases cover matching with and without subfolders, cancelling after the first
 * hit, and a paused search reporting nothing until it is resumed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ControlLibrary;
using Xunit;

namespace ControlLibrary.Tests
{
    public class FileSearchTests : IDisposable
    {
        private readonly DirectoryInfo _root = Directory.CreateTempSubdirectory("filesearch");

        public FileSearchTests()
        {
            File.WriteAllText(Path.Combine(_root.FullName, "a.pdf"), "");
            File.WriteAllText(Path.Combine(_root.FullName, "b.txt"), "");
            Directory.CreateDirectory(Path.Combine(_root.FullName, "sub"));
            File.WriteAllText(Path.Combine(_root.FullName, "sub", "C.PDF"), "");
        }

        public void Dispose() => _root.Delete(true);

        /// <summary>
        /// Reports at once, on the searching thread.
        /// </summary>
        private class Found : IProgress<string>
        {
            public List<string> Files { get; } = new List<string>();
            public Action OnReport { get; set; }
            public void Report(string value)
            {
                // Keeps only the file name, so the expected lists do not depend on where the
                // temporary root was created.
                Files.Add(Path.GetRelativePath(Path.GetDirectoryName(value)!, value));
                OnReport?.Invoke();
            }
        }

        /// <summary>
        /// With allChild the upper-case C.PDF in sub is expected as well, so the "*.pdf" match must
        /// ignore case; without allChild only the top folder counts.
        /// </summary>
        [Theory]
        [InlineData(true, new[] { "C.PDF", "a.pdf" })]
        [InlineData(false, new[] { "a.pdf" })]
        public async Task MatchesInTheFolderAndBelowOnlyWithAllChild(bool allChild, string[] expected)
        {
            var found = new Found();
            await new FileSearch(allChild).SearchAsync(_root, "*.pdf", found);
            // An ordinal sort puts "C.PDF" before "a.pdf", because 'C' (0x43) sorts before 'a'
            // (0x61); the search's own order is left open.
            found.Files.Sort(StringComparer.Ordinal);
            Assert.Equal(expected, found.Files);
        }

        [Fact]
        public async Task CancelStopsTheSearch()
        {
            var search = new FileSearch(true);
            // Cancelling on the first report leaves exactly one recorded file, and SearchAsync is
            // expected to end without throwing.
            var found = new Found { OnReport = () => search.Cts.Cancel() };
            await search.SearchAsync(_root, "*", found);
            Assert.Single(found.Files);
        }

        [Fact]
        public async Task PausedWaitsUntilResumed()
        {
            var search = new FileSearch(false);
            var found = new Found();
            search.Paused();
            Task task = search.SearchAsync(_root, "*.pdf", found);
            // The 300 ms gives a search that ignored the pause time to report. After
            // Paused(false), only a.pdf is expected, because allChild is false.
            await Task.Delay(300);
            Assert.Empty(found.Files);
            search.Paused(false);
            await task;
            Assert.Single(found.Files);
        }
    }
}
