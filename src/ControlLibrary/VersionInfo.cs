using System;
using System.Reflection;
using System.Windows.Media;

namespace ControlLibrary
{
    /// <summary>
    /// What the About dialog shows.
    /// </summary>
    public class VersionInfo
    {
        /// <summary>
        /// "major.minor.build" of the assembly version.
        /// </summary>
        public string VersionStr { get; private set; }
        /// <summary>
        /// major * 10 + minor, so 3.0 gives 30.
        /// </summary>
        public int VersionNum { get; private set; }
        public string Title { get; set; } = string.Empty;
        public string VectorUrl { get; set; } = string.Empty;
        public string Copyright { get; set; } = string.Empty;
        public ImageSource IconImage { get; set; }

        public VersionInfo(Assembly assembly)
        {
            Version version = assembly.GetName().Version ?? new Version();
            VersionStr = string.Format("{0}.{1}.{2}", version.Major, version.Minor, Math.Max(0, version.Build));
            VersionNum = version.Major * 10 + version.Minor;
        }
    } // VersionInfo
}
