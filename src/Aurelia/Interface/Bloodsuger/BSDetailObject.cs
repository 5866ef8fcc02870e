/*
 * Holds the detail of one course item as a flat set of text and flag properties. Which group of
 * properties applies depends on the Type given at construction. The tests read notice, homework
 * and courseware fields from the result of ClGetCourseNodeDetail.
 */
namespace Aurelia.Interface.Bloodsuger
{
    /// <summary>
    /// 公告、作业或课程文件的详细信息
    /// </summary>
    public class BSDetailObject
    {
        public BSDetailObject(BSObjectType type)
        {
            Type = type;
        }

        /// <summary>
        /// Only the constructor sets this. Nothing in the class stops properties of other groups
        /// from being set, so readers choose the group by this value.
        /// </summary>
        public BSObjectType Type { get; private set; }

        //公告
        public string NoticeHeader { get; set; }
        public string NoticeText { get; set; }
        public string NoticeAuthor { get; set; }
        public string NoticeTime { get; set; }

        //作业
        public string HMTitle { get; set; }
        public string HMStartDate { get; set; }
        public string HMDueDate { get; set; }
        public bool HMIsUploadable { get; set; }
        public string HMStatus { get; set; }
        public bool HMIsUploaded { get; set; }
        /// <summary>
        /// Sizes are text with a unit: the upload tests expect "10B" for a ten-byte file.
        /// </summary>
        public string HMUploadFileSize { get; set; }
        public string HMSpec { get; set; }
        public string HMAttachFileName { get; set; }
        public string HMAttachFileUrl { get; set; }
        public bool HMAttachFileExist { get; set; }
        public string HMUploadText { get; set; }
        public string HMUploadFileName { get; set; }
        public string HMUploadFileUrl { get; set; }
        public string HMEvalTeacher { get; set; }
        public string HMEvalDate { get; set; }
        public string HMEvalScore { get; set; }
        public string HMEvalText { get; set; }
        public string HMEvalFileName { get; set; }
        public string HMEvalFileUrl { get; set; }
        public bool HMEvalFileExist { get; set; }

        //课程文件
        public string CWTitle { get; set; }
        public string CWDescript { get; set; }
        public string CWFileSize { get; set; }
        public string CWUploadTime { get; set; }
        public string CWFileUrl { get; set; }
        public string CWFileName { get; set; }
    }
}
