/*
 * Holds XML attribute names, tag names and attribute values as string constants. Bloodsuger takes
 * ISREAD, TRUE, FALSE, OFFLINEFILEPATH, OFFLINEDESCRIPTION and HMURL from here, but writes the
 * other names as literals with equal values, so changing a constant here does not reach those
 * literals. Several constants share a value: NOTICEHEADER, HMTITLE and CWFILENAME are all "text",
 * and NOTICEURL, HMURL and CWFILEURL are all "url".
 */
namespace SystemCore.XML.Operation
{
    /// <summary>
    /// 页面使用到的全局变量
    /// </summary>
    class GlobalVariants
    {
        //常见属性
        public const string ISCHECKED = "IsChecked";
        /// <summary>
        /// DcMarkRead compares this attribute by exact string, so only the lowercase TRUE and FALSE
        /// values below are recognised.
        /// </summary>
        public const string ISREAD = "IsRead";
        public const string ISSYNCHRONIZABLE = "IsSynchronizable";
        public const string ISNOTICABLE = "IsNoticable";
        public const string FALSE = "false";
        public const string TRUE = "true";
        public const string COLOR = "color";
        public const string REDCOLOR = "red";
        public const string BLACKCOLOR = "black";
        /// <summary>
        /// These are the two attribute names DcMarkOfflineUpload writes onto an element.
        /// </summary>
        public const string OFFLINEFILEPATH = "offFilePath";
        public const string OFFLINEDESCRIPTION = "offlineDescription";
        /// <summary>
        /// 默认下载路径
        /// </summary>
        public const string DEFAULTDOWNLOADPATH = ".";

        //公告属性
        public const string NOTICEHEADER = "text";
        public const string NOTICETEXT = "NoticeText";
        public const string NOTICEAUTHOR = "author";
        public const string NOTICETIME = "time";
        public const string NOTICEURL = "url";

        //作业属性
        public const string HMTITLE = "text";
        /// <summary>
        /// ClUploadFile reads the reply target of an assignment from this attribute.
        /// </summary>
        public const string HMURL = "url";
        public const string HMStartDate = "startDate";
        public const string HMDueDate = "dueDate";
        public const string HMSTATUS = "status";
        public const string HMUPLOADFILESIZE = "size";
        public const string HMSPEC = "assignSpec";
        public const string HMATTACHFILENAME = "assignAttach";
        public const string HMATTACHFILEURL = "assignAttachUrl";
        public const string HMUPLOADTEXT = "assignUploadText";
        public const string HMUPLOADFILENAME = "assignUploadAttach";
        public const string HMUPLOADFILEURL = "assignUploadAttachUrl";
        public const string HMEVALTEACHER = "EvalTeacher";
        public const string HMEVALDATE = "EvalDate";
        public const string HMEVALSCORE = "EvalScore";
        public const string HMEVALTEXT = "EvalText";
        public const string HMEVALFILENAME = "EvalFileName";
        public const string HMEVALFILEURL = "EvalFileUrl";

        //课程资料属性
        public const string CWTITLE = "title";
        /// <summary>
        /// CWTITLE reads title while CWFILENAME reads text, the same split ClGetCourseNodeDetail
        /// uses for documents.
        /// </summary>
        public const string CWDESCRIPT = "description";
        public const string CWFILESIZE = "size";
        public const string CWUPLOADTIME = "time";
        public const string CWFILEURL = "url";
        public const string CWFILENAME = "text";

        //其他
        public const string CWLAYER = "layer";

        //标签名属性
        public const string NOTICE = "notice";
        /// <summary>
        /// These tag names must match, case included, the literals GetXmlNodeType switches on;
        /// otherwise loading throws NotSupportedException.
        /// </summary>
        public const string DOCUMENT = "document";
        public const string ASSIGNMENT = "assignment";
        public const string COURSENOTICE = "CourseNotice";
        public const string COURSEDOCUMENTS = "CourseDocuments";
        public const string COURSEASSIGNMENTS = "CourseAssignments";

        public const string PATHDOCUMENTS = "课程文件";
        public const string PATHASSIGNMENTS = "课程作业";
    }
}
