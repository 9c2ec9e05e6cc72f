namespace Messenger.Models
{
    /// <summary>
    /// Attendance stamp sent by CheckTimeBreak: check-in or check-out.
    /// </summary>
    public enum CommuteStatus
    {
        WorkOn,
        WorkOff
    }
}
