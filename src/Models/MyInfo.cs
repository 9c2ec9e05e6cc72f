namespace Messenger.Models
{
    /// <summary>
    /// The signed-in user's own entry in the organization tree.
    /// </summary>
    public class MyInfo : User
    {
    }
}
