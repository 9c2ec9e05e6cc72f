/*
 * Declares the memo server calls the view models use. Most return Tasks to await, but the delete,
 * read, cancel, stamp and temporary-file calls return void despite their Async names, so callers
 * get no result or completion from them. GetBackupFileInfo, DownloadBackupFileUsingDialog and
 * ExpireBackup are synchronous. Several methods take an uploadSerial string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Messenger.Models;
using Newtonsoft.Json.Linq;

namespace Messenger.ViewModels
{
    /// <summary>
    /// The paper (memo) server calls, implemented by PaperService.
    /// </summary>
    public interface IPaperService
    {
        /// <summary>
        /// The void return gives the caller nothing to await and no way to see a failure.
        /// </summary>
        void DeletePapersAsync(string[] paperNoArray);

        void ReadPapersAsync(string[] paperNoArray);

        Task<FileParameter> DownLoadAttachFileAsync(string memoNo, string fileNo, bool isAllFile);

        void CancelFileAttachAsync(string uploadSerial, string attachNumber, long size);

        Task<string> GetSerialNumberForFileAsync();

        Task<PaperResult> GetPaperListAsync(PaperType paperType, int pageNumber, int pageSize, PaperSearchType searchType, PaperFilterType paperFilterType, OrderColType orderColType, OrderBy orderBy, string searchText);

        /// <summary>
        /// Same result type as the long overload, with its filters packed into one SearchOption.
        /// </summary>
        Task<PaperResult> GetPaperListAsync(SearchOption searchOption);

        Task<string> RequestAttachFileAsync(byte[] binary, string uploadSerial, string fileName);

        Task<JObject> SendPaperAsync(string subject, string content, string uploadSerial, string[] receiverNumbers);

        void DeleteTempAttachFileAsync(string uploadSerial, string attachNumber);

        Task<Paper> DetailPaperAsync(string paperNo);

        void StampImportantPaperAsync(string paperNo, string yn);

        Task<JObject> RequestBackup(string userEmailId, string userEmailDomain, PaperType ctype, bool modifyBasicEmail, BackupPeriodType period, string startDate, string endDate);

        List<BackupFileInfo> GetBackupFileInfo(PaperType ctype);

        void DownloadBackupFileUsingDialog(string bakcupFileSerial, string saveFileName);

        /// <summary>
        /// Synchronous and returning raw JSON, so the caller has to read the reply's fields itself.
        /// </summary>
        JObject ExpireBackup(string backupInfoNumber);

        Task<UploadInfo> GetSerialNumberForTossAsync(string mcNo);

        Task<JObject> CheckPaperBackup(string backupInfoNo, PaperType ctype);

        Task<ReadReceiptsResponse> GetReadReceiptsAsync(string memoNo);
    }
}
