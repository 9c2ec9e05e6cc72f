using System.Collections.Generic;
using System.ComponentModel;
using Messenger.Models;
using Newtonsoft.Json;

namespace Messenger.ViewModels
{
    #region enums

    /// <summary>
    /// Paper box; sent as memo_box_name T, R or S.
    /// </summary>
    public enum PaperType
    {
        All,
        Receive,
        Send
    }

    /// <summary>
    /// Search field; All searches every field at once (like_type=or).
    /// </summary>
    public enum PaperSearchType
    {
        None,
        All,
        Sender,
        Receiver,
        Title,
        Content
    }

    public enum PaperFilterType
    {
        None,
        IsNew,
        IsntNew,
        IsAttach,
        Important,
        SendMe
    }

    public enum OrderColType
    {
        None,
        SendDate,
        SenderUserName,
        ReceiverUserName,
        Subject,
        MemoSize
    }

    /// <summary>
    /// Sort direction; the member name in lower case is sent as orderby_type.
    /// </summary>
    public enum OrderBy
    {
        None,
        Asc,
        Desc
    }

    /// <summary>
    /// Rows per page; the value is the page size sent to the server.
    /// </summary>
    public enum PaperViewCountType
    {
        Ten = 10,
        Fifteen = 15,
        Twenty = 20
    }

    public enum PaperSearchMode
    {
        Normal,
        Detail
    }

    public enum BackupPeriodType
    {
        All,
        Select
    }

    public enum BackupPeriod
    {
        LastMonth,
        SixMonthAgo,
        TwelveMonthAgo,
        Manual
    }

    public enum BackupPage
    {
        Setting,
        Downloading,
        Complete
    }

    /// <summary>
    /// Backup state; parsed by name from the server's result code.
    /// </summary>
    public enum PaperBackupResultCode
    {
        SUCCESS,
        RUN,
        STANDBY,
        ERROR
    }

    /// <summary>
    /// The field that gets the focus when the send window opens.
    /// </summary>
    public enum SendingPaperFocusElement
    {
        Receiver,
        Title,
        Content
    }

    /// <summary>
    /// Direction of the image preview's previous/next move.
    /// </summary>
    public enum Direction
    {
        Left,
        Right
    }

    #endregion

    #region JSON replies

    /// <summary>
    /// "result" of the paper list reply (GET memo).
    /// </summary>
    public class PaperResult
    {
        [JsonProperty("total_cnt")]
        public int TotalCount { get; set; }

        [JsonProperty("new_cnt")]
        public int NewCount { get; set; }

        [JsonProperty("data")]
        public BindingList<Paper> Papers { get; set; } = new BindingList<Paper>();
    }

    /// <summary>
    /// Whole reply of GET memo/{no}/read-receipts.
    /// </summary>
    public class ReadReceiptsResponse
    {
        [JsonProperty("resultCode")]
        public string ResultCode { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("result")]
        public List<UserPaperReadTime> Result { get; set; }
    }

    /// <summary>
    /// One receiver of a paper and when they read it (empty while unread).
    /// </summary>
    public class UserPaperReadTime
    {
        [JsonProperty("receiver_no")]
        public string ReceiverNo { get; set; }

        [JsonProperty("receiver_name")]
        public string ReceiverName { get; set; }

        [JsonProperty("read_date")]
        public string ReadDate { get; set; }
    }

    #endregion
}
