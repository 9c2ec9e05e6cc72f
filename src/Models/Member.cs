namespace Messenger.Models
{
    /// <summary>
    /// A node of the organization tree: a User or a Group. The tree nodes that show it
    /// (MemberViewModel) are kept in ViewModelList.
    /// </summary>
    public abstract class Member : BaseModel
    {
        private string _name;

        public string Id { get; set; }

        /// <summary>
        /// A change (group notice, language change, profile) shows at once in every node that
        /// shows this member.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; ViewModelPropertyChange("Name"); }
        }
    }
}
