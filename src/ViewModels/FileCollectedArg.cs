/*
 * Carries the files the view reports and whether they were added to or deleted from the attachment
 * list.
 */
using Messenger.Commons.Enums;
using Messenger.Models;

using System.Collections.Generic;

namespace Messenger.ViewModels
{
    public class FileCollectedArg
    {
        public List<AttachedFile> Files { get; set; }

        public FileCollectedArgType FileCollectedArgType { get; set; }
    }
}
