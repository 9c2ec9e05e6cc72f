namespace Messenger.Commons.Enums
{
    /// <summary>
    /// What changed in an attachment list: files were added, or files were removed.
    /// </summary>
    public enum FileCollectedArgType
    {
        Added,
        Deleted
    }
}
