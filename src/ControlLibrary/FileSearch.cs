using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ControlLibrary
{
    /// <summary>
    /// Finds the files that match a wildcard, for the /pdf and /img starts.
    /// </summary>
    public class FileSearch
    {
        private readonly bool _allChild;
        private volatile bool _paused;

        public CancellationTokenSource Cts { get; } = new CancellationTokenSource();

        /// <summary>
        /// allChild searches the sub-folders too.
        /// </summary>
        public FileSearch(bool allChild)
        {
            _allChild = allChild;
        }

        public void Paused(bool pause = true)
        {
            _paused = pause;
        }

        /// <summary>
        /// Reports the full path of each file in dir that matches pattern ('*' and '?', any
        /// letter case). Waits while paused; a cancel of Cts ends the search without an error.
        /// Folders that can't be read are passed over.
        /// </summary>
        public async Task SearchAsync(DirectoryInfo dir, string pattern, IProgress<string> progress)
        {
            var options = new EnumerationOptions
            {
                RecurseSubdirectories = _allChild,
                IgnoreInaccessible = true,
                MatchCasing = MatchCasing.CaseInsensitive
            };
            foreach (var file in dir.EnumerateFiles(pattern, options))
            {
                while (_paused && !Cts.IsCancellationRequested)
                    await Task.Delay(100);
                if (Cts.IsCancellationRequested)
                    return;
                progress.Report(file.FullName);
            }
        } // SearchAsync
    } // FileSearch
}
