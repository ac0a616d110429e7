/*
 * Keeps the program's window strings, output paths, image options and per-tool command-line
 * options in one shared instance, stored as indented XML under App.WorkPath. LoadSetting reads the
 * file, then fills still-empty values from older registry keys, and finally calls App.SendToFile
 * when the stored version is below 30. SaveSetting writes the same element names that GetSettings
 * matches, so the two lists must stay in step.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows;
using Microsoft.Win32;
using ControlLibrary;

namespace PDFTools.Properties
{
    internal sealed class Settings : ViewModelBase
    {
        /// <summary>
        /// Combined with App.WorkPath on both load and save, so both use the same file.
        /// </summary>
        private const string _strFileName = "PDFTools.xml";
        /// <summary>
        /// Stays 0 when the file has no Version element, and is set to the running version when the
        /// file cannot be read; the check at the end of LoadSetting depends on it.
        /// </summary>
        private int Version;
        /// <summary>
        /// Created when the class is first used; Default returns this same object, so every caller
        /// shares one set of values.
        /// </summary>
        private static Settings defaultInstance = new Settings();

        public static Settings Default { get { return defaultInstance; } }

        public string MainWindow { get; set; } = string.Empty;
        public string SubWindow { get; set; } = string.Empty;
        public string CmdWindow { get; set; } = string.Empty;
        public string Thumbnail { get; set; } = string.Empty;
        public string OutPath { get; set; } = string.Empty;
        public string ImgOutPath { get; set; } = string.Empty;
        public string ComdName { get; set; } = string.Empty;
        public string ComdOther { get; set; } = string.Empty;
        public string PDFFile { get; set; } = string.Empty;
        public bool Folder { get; set; }
        /// <summary>
        /// Starts at -1, unlike the other numeric settings, which start at 0.
        /// </summary>
        public int PDFImage { get; set; } = -1;
        public int ImageType { get; set; }
        public bool OverWrite { get; set; }

        /// <summary>
        /// Fixed at nine entries filled by the constructor; Option1 to Option9 index positions 0 to
        /// 8 directly, so a replacement array needs at least nine non-null entries.
        /// </summary>
        public CommandOption[] CmdOption { get; set; } = new CommandOption[9];

        /// <summary>
        /// Each OptionN reads and writes CmdOption[N-1].Option; for example Option3 is
        /// CmdOption[2], the pdfimages entry, saved under the element name pdfimages.
        /// </summary>
        public string Option1 { get { return CmdOption[0].Option; } set { CmdOption[0].Option = value; } }
        public string Option2 { get { return CmdOption[1].Option; } set { CmdOption[1].Option = value; } }
        public string Option3 { get { return CmdOption[2].Option; } set { CmdOption[2].Option = value; } }
        public string Option4 { get { return CmdOption[3].Option; } set { CmdOption[3].Option = value; } }
        public string Option5 { get { return CmdOption[4].Option; } set { CmdOption[4].Option = value; } }
        public string Option6 { get { return CmdOption[5].Option; } set { CmdOption[5].Option = value; } }
        public string Option7 { get { return CmdOption[6].Option; } set { CmdOption[6].Option = value; } }
        public string Option8 { get { return CmdOption[7].Option; } set { CmdOption[7].Option = value; } }
        public string Option9 { get { return CmdOption[8].Option; } set { CmdOption[8].Option = value; } }


        /// <summary>
        /// Seeds all nine tools with -h; a tool whose element is absent from the file keeps -h
        /// after loading.
        /// </summary>
        public Settings()
        {
            CmdOption[0] = new CommandOption { Name = "pdfdetach", Option = "-h" };
            CmdOption[1] = new CommandOption { Name = "pdffonts", Option = "-h" };
            CmdOption[2] = new CommandOption { Name = "pdfimages", Option = "-h" };
            CmdOption[3] = new CommandOption { Name = "pdfinfo", Option = "-h" };
            CmdOption[4] = new CommandOption { Name = "pdftohtml", Option = "-h" };
            CmdOption[5] = new CommandOption { Name = "pdftopng", Option = "-h" };
            CmdOption[6] = new CommandOption { Name = "pdftoppm", Option = "-h" };
            CmdOption[7] = new CommandOption { Name = "pdftops", Option = "-h" };
            CmdOption[8] = new CommandOption { Name = "pdftotext", Option = "-h" };
        }

        public void SaveSetting()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "    ";

            var fname = Path.Combine(App.WorkPath, _strFileName);
            // The empty catch swallows any failure, such as an unwritable folder, so saving never
            // throws and gives no sign that nothing was written.
            try
            {
                using (XmlWriter w = XmlWriter.Create(fname, settings))
                {
                    w.WriteStartElement("Settings");
                    // The running version is written, so the next load compares that version
                    // instead of 0.
                    w.WriteElementString("Version", string.Format("{0}", App.VerInfo.VersionNum));

                    w.WriteElementString("MainWindow", MainWindow);
                    w.WriteElementString("SubWindow", SubWindow);
                    w.WriteElementString("CmdWindow", CmdWindow);
                    w.WriteElementString("Thumbnail", Thumbnail);
                    w.WriteElementString("OutPath", OutPath);
                    w.WriteElementString("ImgOutPath", ImgOutPath);
                    w.WriteElementString("ComdName", ComdName);
                    w.WriteElementString("ComdOther", ComdOther);
                    w.WriteElementString("PDFFile", PDFFile);
                    // string.Format writes booleans as True or False and integers as digits, for
                    // example PDFImage as -1.
                    w.WriteElementString("Folder", string.Format("{0}", Folder));
                    w.WriteElementString("PDFImage", string.Format("{0}", PDFImage));
                    w.WriteElementString("ImageType", string.Format("{0}", ImageType));
                    w.WriteElementString("OverWrite", string.Format("{0}", OverWrite));

                    w.WriteElementString("pdfdetach", Option1);
                    w.WriteElementString("pdffonts", Option2);
                    w.WriteElementString("pdfimages", Option3);
                    w.WriteElementString("pdfinfo", Option4);
                    w.WriteElementString("pdftohtml", Option5);
                    w.WriteElementString("pdftopng", Option6);
                    w.WriteElementString("pdftoppm", Option7);
                    w.WriteElementString("pdftops", Option8);
                    w.WriteElementString("pdftotext", Option9);

                    w.WriteEndElement();
                }
            }
            catch { }
        }

        public void LoadSetting()
        {
            var fname = Path.Combine(App.WorkPath, _strFileName);

            try
            {
                // Stops at the first element, the Settings root; GetSettings then consumes its
                // children, so this outer loop only reads what is left.
                using (XmlReader r = XmlReader.Create(fname))
                {
                    while (r.Read())
                    {
                        if (r.NodeType == XmlNodeType.Element)
                        {
                            GetSettings(r);
                        }
                    }
                }
            }
            catch
            {
                // Reached when the file is missing or cannot be parsed; values read before a
                // failure stay set.
                Version = App.VerInfo.VersionNum;
            }


            string sPath;
            int nDivide;

            // Only when MainWindow is still empty are the older registry values imported; a
            // nonzero Divide, for example 1, becomes Folder true.
            if (string.IsNullOrEmpty(MainWindow) && GetOldVersion(out sPath, out nDivide))
            {
                OutPath = sPath;
                Folder = nDivide != 0;
            }

            // An empty SubWindow imports from a second registry key: OutType is copied into
            // ImageType unchanged and a nonzero OverWrite becomes true.
            if (string.IsNullOrEmpty(SubWindow) && GetOldVersion(out sPath, out nDivide, out int nOver))
            {
                ImgOutPath = sPath;
                ImageType = nDivide;
                OverWrite = nOver != 0;
            }

            // Versions below 30, including 0 from a file without a Version element, call
            // App.SendToFile for 0 and 1, the second with /ImageConv.
            if (Version < 30)
            {
                App.SendToFile(0, string.Empty, true);
                App.SendToFile(1, "/ImageConv", true);
            }
        }

        /// <summary>
        /// Reads forward from the root, assigning each recognised element by name, so element order
        /// does not matter, unknown names are skipped and a repeated name leaves its last value.
        /// </summary>
        private void GetSettings(XmlReader reader)
        {
            while (reader.Read())
            {
                // Returns control to LoadSetting once the root's closing tag is reached.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Settings") break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        // ReadString returns the element's text, which goes to Libs.CheckValue
                        // with the property's current value as the second argument.
                        case "Version": Version = Libs.CheckValue(reader.ReadString(), Version); break;

                        case "MainWindow": MainWindow = Libs.CheckValue(reader.ReadString(), MainWindow); break;
                        case "SubWindow": SubWindow = Libs.CheckValue(reader.ReadString(), SubWindow); break;
                        case "CmdWindow": CmdWindow = Libs.CheckValue(reader.ReadString(), CmdWindow); break;
                        case "Thumbnail": Thumbnail = Libs.CheckValue(reader.ReadString(), Thumbnail); break;
                        case "OutPath": OutPath = Libs.CheckValue(reader.ReadString(), OutPath); break;
                        case "ImgOutPath": ImgOutPath = Libs.CheckValue(reader.ReadString(), ImgOutPath); break;
                        case "ComdName": ComdName = Libs.CheckValue(reader.ReadString(), ComdName); break;
                        case "ComdOther": ComdOther = Libs.CheckValue(reader.ReadString(), ComdOther); break;
                        case "PDFFile": PDFFile = Libs.CheckValue(reader.ReadString(), PDFFile); break;
                        case "Folder": Folder = Libs.CheckValue(reader.ReadString(), Folder); break;
                        case "PDFImage": PDFImage = Libs.CheckValue(reader.ReadString(), PDFImage); break;
                        case "ImageType": ImageType = Libs.CheckValue(reader.ReadString(), ImageType); break;
                        case "OverWrite": OverWrite = Libs.CheckValue(reader.ReadString(), OverWrite); break;

                        // These names must match those SaveSetting writes; renaming one side alone
                        // leaves that option at -h.
                        case "pdfdetach": Option1 = Libs.CheckValue(reader.ReadString(), Option1); break;
                        case "pdffonts": Option2 = Libs.CheckValue(reader.ReadString(), Option2); break;
                        case "pdfimages": Option3 = Libs.CheckValue(reader.ReadString(), Option3); break;
                        case "pdfinfo": Option4 = Libs.CheckValue(reader.ReadString(), Option4); break;
                        case "pdftohtml": Option5 = Libs.CheckValue(reader.ReadString(), Option5); break;
                        case "pdftopng": Option6 = Libs.CheckValue(reader.ReadString(), Option6); break;
                        case "pdftoppm": Option7 = Libs.CheckValue(reader.ReadString(), Option7); break;
                        case "pdftops": Option8 = Libs.CheckValue(reader.ReadString(), Option8); break;
                        case "pdftotext": Option9 = Libs.CheckValue(reader.ReadString(), Option9); break;
                    }
                }
            }
        }
        /// <summary>
        ///  Version 1.00
        /// </summary>
        /// <param name="outPath"></param>
        /// <param name="nDivide"></param>
        /// <returns></returns>
        private bool GetOldVersion(out string outPath, out int nDivide)
        {
            // Out values are set first because the catch path returns before the reads, and every
            // return must leave them assigned.
            outPath = string.Empty;
            nDivide = 0;
            string regPath = @"SOFTWARE\MelvoLia\PDFTools\1.00\Settings";

            try
            {
                using RegistryKey regKey = Registry.CurrentUser.OpenSubKey(regPath);
                // OpenSubKey returns null when the key does not exist, so this line then throws
                // NullReferenceException and the method returns false.
                outPath = (string)regKey.GetValue("OutPath");
                // Unboxing a missing value, null, to int also throws NullReferenceException, so an
                // absent Divide gives false as well.
                nDivide = (int)regKey.GetValue("Divide");
                regKey.Close();
            }
            catch (NullReferenceException)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Image Conv
        /// </summary>
        /// <param name="outPath"></param>
        /// <param name="outType"></param>
        /// <param name="overWrite"></param>
        /// <returns></returns>
        private bool GetOldVersion(out string outPath, out int outType, out int overWrite)
        {
            // Same steps as the other overload, with three values read from a different key.
            outPath = string.Empty;
            outType = 0;
            overWrite = 0;
            string regPath = @"SOFTWARE\MelvoLia\ImageConv\1.00\Settings";

            try
            {
                using RegistryKey regKey = Registry.CurrentUser.OpenSubKey(regPath);
                outPath = (string)regKey.GetValue("OutPath");
                // A null OutType or OverWrite unboxes with NullReferenceException and makes the
                // method return false.
                outType = (int)regKey.GetValue("OutType");
                overWrite = (int)regKey.GetValue("OverWrite");
                regKey.Close();
            }
            catch (NullReferenceException)
            {
                return false;
            }
            return true;
        }
    }
}
