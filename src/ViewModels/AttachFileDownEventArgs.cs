using System.ComponentModel;

namespace Messenger.ViewModels
{
    public class AttachFiledownEventArgs : DoWorkEventArgs
    {
        public string McNo { get; set; }
        public string FileNo { get; set; }
        public string FileName { get; set; }
        public bool IsZip { get; set; }

        public AttachFiledownEventArgs(object argument) : base(argument)
        {
        }
    }
}
