/*
 * Holds an open-source component's name with its full licence text, set once through the
 * constructor.
 */
namespace Messenger.Views
{
    public class OpensourceLicenseWholeSentence
    {
        public string Name { get; private set; }
        public string Content { get; private set; }

        public OpensourceLicenseWholeSentence(string name, string content)
        {
            this.Name = name;
            this.Content = content;
        }
    }
}
