using System.Windows;
using Microsoft.Win32;

namespace ControlLibrary
{
    public enum FolderResult
    {
        OK,
        Cancel
    }

    /// <summary>
    /// Asks for a folder, starting at SelectedPath; the chosen one is then in SelectedPath.
    /// </summary>
    public class FolderOpenDialog
    {
        public string Title { get; set; } = string.Empty;
        public string SelectedPath { get; set; } = string.Empty;

        public FolderResult ShowDialog(Window owner)
        {
            var dialog = new OpenFolderDialog
            {
                Title = Title,
                InitialDirectory = SelectedPath
            };
            if (true != dialog.ShowDialog(owner))
                return FolderResult.Cancel;
            SelectedPath = dialog.FolderName;
            return FolderResult.OK;
        } // ShowDialog
    } // FolderOpenDialog
}
