/*
 * Result and event-argument types for the course-site interface; BSUploadInfo carries data, and
 * the other four classes here are empty.
 */
using System;

namespace Aurelia.Interface.Bloodsuger
{
    public class BSUploadInfo
    {
        /// <summary>
        /// Both values are fixed here, because the private setters give no other way to change
        /// them.
        /// </summary>
        public BSUploadInfo(bool fileUploaded, string message)
        {
            FileUploaded = fileUploaded;
            Message = message;
        }

        public bool FileUploaded { get; private set; }

        public string Message { get; private set; }
    }

    public class ReportObject
    {
    }

    public class OfflineUploadArgs : EventArgs
    {
    }

    public class RemindersArgs : EventArgs
    {
    }

    public class BSNodeArgs : EventArgs
    {
    }
}
