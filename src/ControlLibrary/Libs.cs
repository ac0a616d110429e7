using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace ControlLibrary
{
    public static class Libs
    {
        /// <summary>
        /// A SendTo entry: the shortcut's name and text, the arguments before the files, and the
        /// batch file that a packaged build starts through.
        /// </summary>
        public class ShortData
        {
            public string appName = string.Empty;
            public string linkFile = string.Empty;
            public string batchFile = string.Empty;
            public string description = string.Empty;
            public string argment = string.Empty;
            public bool japan;
            public int iconNo;
        }

        /// <summary>
        /// What a packaged build's SendTo batch file needs: {0} protocol, {1} the arguments and
        /// {2} files are put into cmd.
        /// </summary>
        public class StoreData
        {
            public string protocol = string.Empty;
            public string moduleIcon = string.Empty;
            public string files = string.Empty;
            public string cmd = string.Empty;
        }

        /// <summary>
        /// The SendTo batch file of a packaged build: every file it gets is followed by '*' in
        /// PRM, and the program is started as "protocol + arguments + '?' + files", the form
        /// ArgumentSplit takes apart.
        /// </summary>
        public const string SendToCmd =
            "@echo off\r\n" +
            "set PRM=\r\n" +
            ":loop\r\n" +
            "if \"%~1\"==\"\" goto run\r\n" +
            "set PRM=%PRM%%~1*\r\n" +
            "shift\r\n" +
            "goto loop\r\n" +
            ":run\r\n" +
            "start \"\" \"{0}{1}?{2}\"\r\n";

        /// <summary>
        /// Returns args, except that one starting with protocol is URL-decoded and split into
        /// arguments at spaces (double quotes keep a space); its file list after '?' comes back in
        /// doubleCommand, which is empty otherwise.
        /// </summary>
        public static string[] ArgumentSplit(string[] args, string protocol, out string doubleCommand)
        {
            doubleCommand = string.Empty;
            var list = new List<string>();
            foreach (string arg in args)
            {
                if (!arg.StartsWith(protocol, StringComparison.OrdinalIgnoreCase))
                {
                    list.Add(arg);
                    continue;
                }
                string text = Uri.UnescapeDataString(arg.Substring(protocol.Length));
                int index = text.IndexOf('?');
                if (0 <= index)
                {
                    doubleCommand = text.Substring(index + 1);
                    text = text.Substring(0, index);
                }
                foreach (Match m in Regex.Matches(text, "\"([^\"]*)\"|(\\S+)"))
                    list.Add(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value);
            }
            return list.ToArray();
        } // ArgumentSplit

        /// <summary>
        /// The settings reader: text that does not parse keeps value.
        /// </summary>
        public static int CheckValue(string text, int value) => int.TryParse(text, out int result) ? result : value;

        public static bool CheckValue(string text, bool value) => bool.TryParse(text, out bool result) ? result : value;

        public static string CheckValue(string text, string value) => text ?? value;

        /// <summary>
        /// A file path as an absolute URI, for BitmapImage.UriSource.
        /// </summary>
        public static Uri MediaUri(string path) => new Uri(Path.GetFullPath(path), UriKind.Absolute);

        /// <summary>
        /// The nearest element of type T from element up the visual tree, element itself
        /// included; null when there is none.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject element) where T : class
        {
            while (null != element)
            {
                if (element is T found)
                    return found;
                element = VisualTreeHelper.GetParent(element);
            }
            return null;
        } // FindAncestor

        /// <summary>
        /// Copies a resource of the program (a pack URI) to file; an existing file is kept
        /// unless overwrite.
        /// </summary>
        public static void CopyModuleIcon(string file, string uri, bool overwrite)
        {
            if (!overwrite && File.Exists(file))
                return;
            using (var source = Application.GetResourceStream(new Uri(uri)).Stream)
            using (var target = new FileStream(file, FileMode.Create))
            {
                source.CopyTo(target);
            }
        } // CopyModuleIcon

        /// <summary>
        /// Adds the program to the user's SendTo folder as the shortcut sc.linkFile: to the
        /// program itself with sc.argment, or with st to a batch file that starts it through its
        /// protocol. An entry that is already there is kept unless del, which deletes the old
        /// shortcut and batch file first so they are made anew. A window gets a short note.
        /// </summary>
        public static void SendToFile(ShortData sc, StoreData st, bool del, Window win)
        {
            string link = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SendTo), sc.linkFile);
            if (del)
            {
                File.Delete(link);
                File.Delete(sc.batchFile);
            }
            else if (File.Exists(link))
            {
                Note(win, sc.japan ? $"「送る」に {sc.appName} は登録済みです" : $"{sc.appName} is already in Send To");
                return;
            }

            string target = Environment.ProcessPath;
            string args = sc.argment;
            string icon = $"{target},{sc.iconNo}";
            if (null != st)
            {
                File.WriteAllText(sc.batchFile, string.Format(st.cmd, st.protocol, sc.argment, st.files));
                target = sc.batchFile;
                args = string.Empty;
                icon = st.moduleIcon;
            }
            ShortCut.Create(link, target, args, sc.description, icon);
            Note(win, sc.japan ? $"「送る」に {sc.appName} を登録しました" : $"{sc.appName} was added to Send To");
        } // SendToFile

        private static void Note(Window win, string text)
        {
            if (null != win)
                MsgBox.PopupTip(win, text, Colors.LightYellow, Colors.Black);
        } // Note

        /// <summary>
        /// True when exePath lies in an installed package (under WindowsApps); folder is then the
        /// package's local data folder, named by its family name, and empty otherwise.
        /// </summary>
        public static bool GetStoreLocal(string exePath, string familyName, out string folder)
        {
            folder = string.Empty;
            if (0 > exePath.IndexOf(@"\WindowsApps\", StringComparison.OrdinalIgnoreCase))
                return false;
            folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Packages", familyName, "LocalState");
            return true;
        } // GetStoreLocal
    } // Libs
}
