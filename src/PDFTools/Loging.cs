/*
 * Collects log lines in a temporary file and copies them to the final log path when the run ends.
 * Create opens the writer, WriteLine appends and counts lines, and CopyLogFile closes the writer
 * and copies only if something was written. Copy refuses while the writer is open, so Close must
 * run first. A LogFile setting of "no" turns off both copying and opening, and Delete removes the
 * temporary file.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using System.Diagnostics;
using ControlLibrary;
using PDFTools.Properties;

namespace PDFTools
{
  public class Loging
  {
    private string _logTemp;
    private string _logFile;
    private StreamWriter _logWriter;
    private int _msgCount;
    public int MsgCount { get { return _msgCount; } }

    public Loging(string logName)
    {
      _logTemp = Path.GetTempFileName();
      _logFile = Path.Combine(App.OutPath, logName);
      // A configured LogFile longer than two characters wins only if its directory exists;
      // otherwise the log goes to OutPath under logName.
      if(2 < App.LogFile.Length && Directory.Exists(Path.GetDirectoryName(App.LogFile)))
      {
        _logFile = App.LogFile;
      }
    }
    public bool Create()
    {
      try
      {
        if(_logWriter == null)
        {
          // Appends in UTF-8; a second Create while the writer is open returns false and keeps the
          // existing writer.
          _logWriter = new StreamWriter(_logTemp, true, Encoding.UTF8);
          return true;
        }
      }
      catch { }
      return false;
    }

    public bool Copy(string outfile)
    {
      try
      {
        if(_logWriter == null)
        {
          File.Copy(_logTemp, outfile, true);
          return true;
        }
      }
      catch { }
      return false;
    }

    public void CopyLogFile(Window win, string title)
    {
      if("no" == App.LogFile.ToLower())
      {
        return;
      }
      Close();
      if(0 == MsgCount)
      {
        return; // ログがないので処理を抜ける
      }
      if(Copy(_logFile))
      {
        // Reports the path actually written when a configured path went unused because its
        // directory was missing; the comparison ignores case.
        if(2 < App.LogFile.Length
        && 0 != String.Compare(_logFile, App.LogFile, true))
        {
          MsgBox.Show(win, Resources.W_LOGPATH + "\n" + _logFile,
            title, MessageBoxButton.OK, MessageBoxImage.Information);
        }
      }
      else
      {
        string path = Path.GetDirectoryName(_logFile);
        string name = Path.GetFileNameWithoutExtension(_logFile);
        string ext = Path.GetExtension(_logFile);
        int c = 1;
        while(true)
        {
          // Tries numbered siblings from 1 upward, e.g. log.txt becomes log_(1).txt, then
          // log_(2).txt, and copies to the first name not already present.
          string logname = Path.Combine(path, string.Format("{0}_({1}){2}", name, c, ext));
          if(!File.Exists(logname))
          {
            if(Copy(logname))
            {
              _logFile = logname;
              MsgBox.Show(win, Resources.M_LOGFILE + "\n" + logname,
                title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
              MsgBox.Show(win, Resources.E_LOGFILE, title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return;
          }
          c++;
        }
      }
    } // CopyLogFile

    public void LogOpen()
    {
      if("no" == App.LogFile.ToLower())
      {
        return;
      }
      try
      {
        if(File.Exists(_logFile))
          Process.Start(new ProcessStartInfo(_logFile) { UseShellExecute = true });
      }
      catch { }
    } // LogOpen

    public bool WriteLine(string msg)
    {
      try
      {
        if(_logWriter != null)
        {
          _logWriter.WriteLine(msg);
          // Counts only lines actually written, so CopyLogFile skips the copy when nothing was
          // logged.
          _msgCount++;
          return true;
        }
      }
      catch { }
      return false;
    }

    public bool Close()
    {
      try
      {
        if(_logWriter != null)
        {
          _logWriter.Close();
          _logWriter = null;
          return true;
        }
      }
      catch { }
      return false;
    }

    public bool Delete()
    {
      Close();
      try
      {
        if(File.Exists(_logTemp))
        {
          File.Delete(_logTemp);
          return true;
        }
      }
      catch { }
      return false;
    }
  } // Loging
}
