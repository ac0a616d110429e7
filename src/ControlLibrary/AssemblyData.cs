using System.IO;
using System.Reflection;

namespace ControlLibrary
{
    public static class AssemblyData
    {
        /// <summary>
        /// The folder for the program's own files: folder when given, else the assembly's folder.
        /// </summary>
        public static string GetFilePath(Assembly assembly, string folder)
        {
            return string.IsNullOrEmpty(folder) ? Path.GetDirectoryName(assembly.Location) : folder;
        } // GetFilePath
    } // AssemblyData
}
