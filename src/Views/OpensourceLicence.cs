namespace Messenger.Views
{
    /// <summary>
    /// Plain settable data for one open-source licence list entry.
    /// </summary>
    public class OpensourceLicence
    {
        public string Name { get; set; }
        public string Copyright { get; set; }
        public string Url { get; set; }
        public string Licence { get; set; }
    }
}
