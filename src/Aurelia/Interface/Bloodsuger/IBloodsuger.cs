/*
 * Defines what the user interface calls on the course site. Dc methods read or change tree state
 * at once, and some return the nodes that changed. Cl methods are tasks: they take a
 * BackgroundWorker and DoWorkEventArgs and report success plus a value through BooleanArgs, and
 * the tests pass null for both. Events tell the interface about downloads, reminders and pending
 * offline uploads. In the tests, the nodes passed to the other calls are taken from the NewBorn
 * list returned by ClLoadBloodsuger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Aurelia.Interface.Bloodsuger
{
    /// <summary>
    /// 用户界面调用的核心接口
    /// </summary>
    public interface IBloodsuger
    {
        event EventHandler<OfflineUploadArgs> OnDetectPendingOfflineUpload;
        event EventHandler<RemindersArgs> OnShowReminder;
        event EventHandler<BSNodeArgs> OnDisableAbortSynchronize;
        event EventHandler<BSNodeArgs> OnDisableAbortDownload;
        event EventHandler<BSNodeArgs> OnItemDownloaded;
        event EventHandler<BSNodeArgs> OnItemStartDownload;

        IBSNodeFactory Factory { get; }

        #region 数据修改接口
        string DcGetCourseSummary(TBSNode node);
        void DcSetCourseNoticable(TBSNode node, bool value);
        void DcSetCourseSynchronizable(TBSNode node, bool value);
        void DcAbortGetCourseNodeDetail();
        IList<TBSNode> DcIgnoreNotice(TBSNode node, bool value);
        /// <summary>
        /// The tests show the returned list holds the node, any children it marks, and each parent
        /// whose read state flips. For example, marking a course's last unread folder also returns
        /// the course.
        /// </summary>
        IList<TBSNode> DcMarkRead(TBSNode node, bool value);
        /// <summary>
        /// In the tests this agrees with the HMIsUploadable flag in the detail of the same
        /// assignment.
        /// </summary>
        bool DcUploadable(TBSNode node);
        void DcMarkOfflineUpload(TBSNode node, string filePath, string description);
        void DcAbortSynchronizeCourse(TBSNode node);
        void DcAbortDownloadCourse(TBSNode node);
        #endregion

        #region 各种任务
        /// <summary>
        /// Result is false on a wrong password. On success, Value.BSUpdateInfo.NewBorn pairs tree
        /// nodes with their parents, and the parent in the first pair is the tree root.
        /// </summary>
        BooleanArgs<BSModeInfo> ClLoadBloodsuger(string username, string password, CourseDisplayMode mode, BackgroundWorker worker, DoWorkEventArgs e);
        BooleanArgs<string> ClLougoutBloodsuger(BackgroundWorker worker, DoWorkEventArgs e);
        /// <summary>
        /// Fails for a course node, which has no detail of its own.
        /// </summary>
        BooleanArgs<BSDetailObject> ClGetCourseNodeDetail(TBSNode node, BackgroundWorker worker, DoWorkEventArgs e);
        BooleanArgs<BSUploadInfo> ClUploadFile(TBSNode node, string filePath, string description, BackgroundWorker worker, DoWorkEventArgs e);
        BooleanArgs<BSModeInfo> ClSetCourseDisplayMode(CourseDisplayMode mode, BackgroundWorker worker, DoWorkEventArgs e);
        BooleanArgs<BSUploadInfo[]> ClOfflineUpload(IList<TBSNode> nodes, BackgroundWorker worker, DoWorkEventArgs e);
        BooleanArgs<string> ClStartBackgroundMonitor(BackgroundWorker worker, DoWorkEventArgs e);
        BooleanArgs<BSUpdateInfo> ClDownloadCourse(TBSNode node, BackgroundWorker worker, DoWorkEventArgs e);
        BooleanArgs<BSUpdateInfo> ClSynchronizeAll(BackgroundWorker worker, DoWorkEventArgs e);
        BooleanArgs<string> ClExternOpenLocalFile(TBSNode node, BackgroundWorker worker, DoWorkEventArgs e);
        BooleanArgs<string> ClExternOpenNormalFile(string filePath, BackgroundWorker worker, DoWorkEventArgs e);
        /// <summary>
        /// Value is a message rather than the path: a success text, an already-exists text, or an
        /// error text when the download fails.
        /// </summary>
        BooleanArgs<string> ClSaveAsFile(string url, string savePath, BackgroundWorker worker, DoWorkEventArgs e);
        BooleanArgs<ReportObject> ClGetCourseReport(TBSNode node, BackgroundWorker worker, DoWorkEventArgs e);
        BooleanArgs<ReportObject> ClGetGeneralReport(TBSNode node, BackgroundWorker worker, DoWorkEventArgs e);
        #endregion

        #region OBSOLETE INTERFACE
        void GcSetCourseDisplayMode(CourseDisplayMode mode);
        void GcSynchronizeCourse(TBSNode node);
        void GcSynchronizeAll();
        void GcOfflineUpload(IList<TBSNode> nodes);
        void GcSaveAsFile(string filePath);
        void GcDownloadCourse(TBSNode node);
        #endregion
    }
}
