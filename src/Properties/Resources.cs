// Silent placeholder sound: Resources/Sounds/noti.wav is a short silent WAV standing in for the notification sound.
using System.IO;

namespace Messenger.Properties
{
    /// <summary>
    /// Files embedded in the assembly (Messenger.csproj gives each its logical name).
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The notification sound (WAV) for SoundPlayer. Every read opens a new stream.
        /// </summary>
        internal static UnmanagedMemoryStream noti
        {
            get { return (UnmanagedMemoryStream)typeof(Resources).Assembly.GetManifestResourceStream("Messenger.Properties.Resources.noti.wav"); }
        }
    }
}
