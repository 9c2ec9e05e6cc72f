/*
 * Keeps a local record of where files were saved, one JSON array file per room under a per-user
 * Files folder in local application data. Each entry holds msgSeq, fileSeq, path, sentDate and
 * sentTime. WriteFileInfoData adds or replaces an entry by fileSeq, CheckFileInfoData looks up a
 * path by msgSeq, DeleteFileInfoData drops an entry by msgSeq, and ExpireFileInfoData prunes old
 * entries. Each method reads the whole file, and an error in any of them deletes that room's file,
 * losing every entry for the room.
 */
namespace Messenger.Models
{
    using Messenger.Commons;
    using Messenger.ViewModels;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public class SaveFileInfo : BaseModel
    {
        public SaveFileInfo()
        {
        }

        public void WriteFileInfoData(string roomSeq, object data)
        {
            // The folder is keyed by the logged-in UserSeq, so records are kept separately per
            // user.
            var userDataDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                $"Zenvoza/Messenger/{Auth.Instance().UserSeq}/Files/");
            var fileName = Path.Combine(userDataDir, $"{roomSeq}.data");

            try
            {
                // data must be a MsgFile. Anything else leaves msgFile null, which throws below
                // and, through the catch, deletes the room file.
                var msgFile = data as MsgFile;

                DirectoryInfo directoryInfo = new DirectoryInfo(userDataDir);
                if (!directoryInfo.Exists)
                {
                    directoryInfo.Create();
                }

                JArray jArrayLocalFiles = null;

                if (File.Exists(fileName))
                {
                    // An entry without fileSeq throws in the search below, and the whole file is
                    // deleted.
                    jArrayLocalFiles = JArray.Parse(File.ReadAllText(fileName));
                    // 기존에 파일 있으면 삭제하고 다시 입력하게 하자
                    var files = jArrayLocalFiles.FirstOrDefault(item => { return item["fileSeq"].ToString().Equals(msgFile.FileSeq); });
                    if (files != null)
                    {
                        jArrayLocalFiles.Remove(files);
                    }
                }
                else
                {
                    jArrayLocalFiles = new JArray();
                }

                // The new entry always goes at the end, so a replaced entry moves to the end of
                // the array.
                jArrayLocalFiles.Add(JObject.FromObject(new
                {
                    msgSeq = msgFile.MsgSeq,
                    fileSeq = msgFile.FileSeq,
                    path = msgFile.Path,
                    sentDate = msgFile.SentDate,
                    sentTime = msgFile.SentTime
                }));

                File.WriteAllText(fileName, jArrayLocalFiles.ToString());
            }
            catch (JsonReaderException e)
            {
                // A file that cannot be parsed is deleted, so the next write starts a fresh array.
                Logger.Error(e);
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
        }

        public string CheckFileInfoData(string roomSeq, string msgSeq)
        {
            // Declared before the try so the catch knows which file to delete. It stays null if
            // the path cannot be built.
            string fileName = default(string);
            try
            {
                var userDataDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    $"Zenvoza/Messenger/{Auth.Instance().UserSeq}/Files/");
                fileName = Path.Combine(userDataDir, $"{roomSeq}.data");

                DirectoryInfo directoryInfo = new DirectoryInfo(userDataDir);
                if (!directoryInfo.Exists)
                {
                    directoryInfo.Create();
                }

                JArray jArrayLocalFiles = null;

                if (File.Exists(fileName))
                {
                    jArrayLocalFiles = JArray.Parse(File.ReadAllText(fileName));
                    // Returns the path of the first entry with that msgSeq; with duplicates the
                    // earlier entry wins. No match or no file gives null.
                    var files = jArrayLocalFiles.FirstOrDefault(item => { return item["msgSeq"].ToString().Equals(msgSeq); });
                    if (files != null)
                    {
                        return files["path"].ToString();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                if (!string.IsNullOrWhiteSpace(fileName) && File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            return null;
        }

        public void DeleteFileInfoData(string roomSeq, string msgSeq)
        {
            var userDataDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                $"Zenvoza/Messenger/{Auth.Instance().UserSeq}/Files/");
            var fileName = Path.Combine(userDataDir, $"{roomSeq}.data");

            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(userDataDir);
                if (!directoryInfo.Exists)
                {
                    directoryInfo.Create();
                }

                JArray jArrayLocalFiles = null;

                if (File.Exists(fileName))
                {
                    jArrayLocalFiles = JArray.Parse(File.ReadAllText(fileName));
                    var files = jArrayLocalFiles.FirstOrDefault(item => { return item["msgSeq"].ToString().Equals(msgSeq); });
                    // Only the first matching entry is removed, and the file is rewritten only
                    // when an entry was removed.
                    if (files != null)
                    {
                        jArrayLocalFiles.Remove(files);

                        File.WriteAllText(fileName, jArrayLocalFiles.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                if (!string.IsNullOrWhiteSpace(fileName) && File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
        }

        public void ExpireFileInfoData(string roomSeq)
        {
            var userDataDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                $"Zenvoza/Messenger/{Auth.Instance().UserSeq}/Files/");
            var fileName = Path.Combine(userDataDir, $"{roomSeq}.data");

            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(userDataDir);
                if (!directoryInfo.Exists)
                {
                    directoryInfo.Create();
                }

                JArray jArrayLocalFiles = null;

                if (File.Exists(fileName))
                {
                    jArrayLocalFiles = JArray.Parse(File.ReadAllText(fileName));

                    // ToList copies the entries, so removing from jArrayLocalFiles inside the loop
                    // does not disturb the iteration.
                    jArrayLocalFiles.ToList().ForEach(jTokenItem => {
                        if (jTokenItem != null)
                        {
                            DateTime dateTimeNow = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                            // An entry whose sentDate and sentTime do not form a parseable date
                            // throws, and the catch deletes the whole room file.
                            DateTime dateTimeExpireCheck = Convert.ToDateTime(jTokenItem["sentDate"].ToString() + " " + jTokenItem["sentTime"].ToString());
                            TimeSpan dateTImeSpan = dateTimeNow.Subtract(dateTimeExpireCheck);
                            // Entries whose elapsed whole days reach 95 are dropped. A file sent
                            // 95 days and 2 hours ago gives Days 95 and is removed; one sent 94
                            // days and 23 hours ago gives 94 and stays.
                            if (dateTImeSpan.Days >= 95)
                            {
                                jArrayLocalFiles.Remove(jTokenItem);
                            }
                        }
                    });
                    // Written back even when nothing expired.
                    File.WriteAllText(fileName, jArrayLocalFiles.ToString());
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                if (!string.IsNullOrWhiteSpace(fileName) && File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
        }
    }
}
