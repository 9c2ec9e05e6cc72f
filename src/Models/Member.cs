namespace Messenger.Models
{
    /// <summary>
    /// A node of the organization tree: a User or a Group. The tree nodes that show it
    /// (MemberViewModel) are kept in ViewModelList.
    /// </summary>
    public abstract class Member : BaseModel
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
