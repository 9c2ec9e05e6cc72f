/*
 * Decides whether the running program needs an update by downloading a text file from the
 * configured update path on a background worker. DoWork fetches the file, ReadData parses it into
 * sections of entries in _fileInfo, and two checks compare those entries with the executable's
 * file version and with the size of a history file next to it. The outcome reaches the caller's
 * completion handler as a NetResult in the event's Result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Messenger.Commons;
using Messenger.Models;
using RestSharp;

namespace Messenger.Networks
{
  public class XVersion
  {
    /// <summary>
    /// Maps a section name to its entries; a line without '=' is stored under the key "History".
    /// </summary>
    private Dictionary<string, Dictionary<string, string>> _fileInfo;

    private XVersion()
    {
      _fileInfo = new Dictionary<string, Dictionary<string, string>>();
    }

    public void InitXVersion()
    {
      _fileInfo.Clear();
    }

    /// <summary>
    /// Returns at once; the handler runs after DoWork and reads the NetResult from Result, while
    /// exceptions other than ApplicationException surface in the event's Error instead.
    /// </summary>
    public void GetData(RunWorkerCompletedEventHandler handler)
    {
      BackgroundWorker worker = new BackgroundWorker();
      worker.DoWork += new DoWorkEventHandler(DoWork);
      worker.RunWorkerCompleted += handler;
      worker.RunWorkerAsync();
    }

    private void DoWork(object sender, DoWorkEventArgs e)
    {
      string updatePath = Prefix.Instance().GetData("updatepath");
      RestClient client = new RestClient(updatePath);
      RestRequest request = new RestRequest(Method.GET);
      try
      {
        IRestResponse response = client.Execute(request);
        if (response.ResponseStatus != ResponseStatus.Completed
            || response.StatusCode != System.Net.HttpStatusCode.OK
            || response.ErrorException != null)
        {
          string errorMessage = string.Format("[RestStatus] ResponseStatus : {0}, StatusCode : {1}", response.ResponseStatus, response.StatusCode);
          throw new ApplicationException(errorMessage, response.ErrorException);
        }

        ReadData(response.RawBytes);
        // The version is checked first; the size check runs only when the versions match, and
        // either mismatch yields UPDATE.
        if (!CheckFileVersion() || !CheckFileCrc())
        {
          e.Result = new NetResult(Protocol.XVERSION, NetStatus.UPDATE);
        }
        else
        {
          e.Result = new NetResult(Protocol.XVERSION, NetStatus.NO_ERROR);
        }
        // Emptied after each completed check so a later GetData can add the same sections again.
        _fileInfo.Clear();
      }
      catch (ApplicationException ex)
      {
        e.Result = new NetResult(Protocol.XVERSION, NetStatus.ERROR);
        Logger.Error(ex.Message);
      }
    }

    private void ReadData(byte[] rawBytes)
    {
      Stream stream = new MemoryStream(rawBytes);
      StreamReader streamReader = new StreamReader(stream);
      string key = null;
      string line = null;
      // In a do-while, continue jumps to the loop condition, so a blank line is skipped and the
      // null returned at the end of the stream ends the loop.
      do
      {
        line = streamReader.ReadLine();
        if (line == null || line.Length <= 0)
        {
          continue;
        }

        if (line.Contains('[') && line.Contains(']'))
        {
          // "[FILE_VERSION]" becomes the section key FILE_VERSION, and following lines are added
          // to it.
          key = line.TrimStart('[').TrimEnd(']');
          _fileInfo.Add(key, new Dictionary<string, string>());
        }
        else
        {
          // Splits at the first '=', so "a=b=c" gives key "a" and value "b=c".
          int index = line.IndexOf("=");
          if (index > -1)
          {
            string pairKey = line.Substring(0, index);
            string pairValue = line.Substring(index+1);
            _fileInfo[key].Add(pairKey, pairValue);
          }
          else
          {
            _fileInfo[key].Add("History", line);
          }
        }
      } while (line != null);
      streamReader.Close();
      stream.Close();
    }

    private bool CheckFileCrc()
    {
      string appPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
      string filePath = Path.Combine(appPath, "MessengerHistory.txt");
      FileInfo fileInfo = new FileInfo(filePath);
      string fileCrc = _fileInfo["FILE_CRC"]["History"];
      // The History line is tab-separated, and its second field is the expected byte count:
      // "x\t1024" requires the history file to be 1024 bytes long.
      string[] crcList = fileCrc.Split('\t');
      long crcContent = long.Parse(crcList[1]);
      try
      {
        // A missing file makes Length throw FileNotFoundException, which counts as a mismatch.
        if (crcContent != fileInfo.Length)
        {
          return false;
        }
      }
      catch (FileNotFoundException ex)
      {
        Logger.Error(ex.Message);
        return false;
      }
      return true;
    }

    private bool CheckFileVersion()
    {
      string fileName = Process.GetCurrentProcess().MainModule.FileName;
      FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(fileName);
      Dictionary<string, string> versions = _fileInfo["FILE_VERSION"];
      string serverVersion = null;
      versions.TryGetValue("FileVersion", out serverVersion);
      // Exact string comparison with the executable's FileVersion; a missing FileVersion entry
      // also means an update.
      if (serverVersion == null || !serverVersion.Equals(myFileVersionInfo.FileVersion))
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// The constructor is private, so callers reach the shared object through this method.
    /// </summary>
    public static XVersion Instance()
    {
      return Singleton<XVersion>.Instance;
    }
  }
}
