namespace Messenger.Networks
{
    /// <summary>
    /// Which network operation a result or callback belongs to.
    /// </summary>
    public enum Protocol
    {
        AUTH,
        CHECKTIMEBREAK,
        DOWNLOAD,
        DOWNLOAD_COMPLEATE,
        DOWNLOAD_PROGRESS,
        EMOTICONDOWNLOAD_COMPLEATE,
        FAVORITES,
        GETADMININFO,
        IMAGEPREVIEW_CACHE,
        IMAGE_CACHE,
        IMAGE_CACHE_ERROR,
        MOBILELIST,
        ORGANIZATION,
        ORGGROUP,
        OTPMAILAUTH,
        PREFIX,
        ROOMSEARCH,
        SETADMININFO,
        UPLOAD,
        UPLOAD_COMPLEATE,
        UPLOAD_ERROR,
        UPLOAD_PROGRESS,
        XVERSION,
        ZOOKEEPER
    }

    /// <summary>
    /// Outcome of a network operation. NO_ERROR, SUCCESS, OK and NORMAL are one value, 0: the
    /// models report NO_ERROR, and their callers test SUCCESS, OK, NORMAL or (int)status == 0.
    /// </summary>
    public enum NetStatus
    {
        NO_ERROR = 0,
        SUCCESS = NO_ERROR,
        OK = NO_ERROR,
        NORMAL = NO_ERROR,
        ERROR,
        CHECK_ORG,
        CHECK_OTP,
        CHECK_PASS,
        ERROR_OTP,
        UPDATE
    }

    /// <summary>
    /// Presence of a user. NULL (0) is the state of a user whose presence has not been received
    /// yet. ONLINE and ABSENT carry the server's status codes "1" and "2".
    /// </summary>
    public enum UserStatus
    {
        NULL = 0,
        ONLINE = 1,
        ABSENT = 2,
        OFFLINE,
        MOBILE
    }
}
