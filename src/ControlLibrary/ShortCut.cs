using System;
using System.IO;

namespace ControlLibrary
{
    /// <summary>
    /// Shell shortcuts (.lnk) through the Windows Script Host's shell object.
    /// </summary>
    public static class ShortCut
    {
        private static dynamic Shell() => Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));

        /// <summary>
        /// The path the shortcut points to.
        /// </summary>
        public static string GetLinkFile(string lnk)
        {
            return (string)Shell().CreateShortcut(lnk).TargetPath;
        } // GetLinkFile

        internal static void Create(string lnk, string target, string args, string description, string icon)
        {
            dynamic link = Shell().CreateShortcut(lnk);
            link.TargetPath = target;
            link.Arguments = args;
            link.Description = description;
            link.IconLocation = icon;
            link.WorkingDirectory = Path.GetDirectoryName(target);
            link.Save();
        } // Create
    } // ShortCut
}
