/*
 * Implements IBloodsuger over an XML document held by an XmlUpdate. ClLoadBloodsuger loads the XML
 * for the given credentials. BuildBSTree then walks it depth-first, creating one node per element
 * through the factory, recording each (child, parent) pair and filling two maps between nodes and
 * elements. Most later Dc and Cl calls look a node up in those maps and read or write attributes
 * of its element, so they depend on a prior load. Logout empties the maps and nulls the XML and
 * factory, and the next load recreates them. Several interface members only throw
 * NotSupportedException or do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aurelia.Interface.Bloodsuger;
using Aurelia;
using Aurelia.Interface;
using System.Web;
using System.ComponentModel;
using System.Xml;
using SystemCore.XML.Operation;
using Aurelia.UI.Bloodsuger;

namespace SystemCore.UIInterface
{
    /// <summary>
    /// Most public methods begin by looking a node up in the maps below, so a node that was not
    /// registered by this instance's last load throws KeyNotFoundException.
    /// </summary>
    public class Bloodsuger:IBloodsuger
    {
        /// <summary>
        /// Created in the constructor with this instance passed in, nulled at logout, and recreated
        /// by ClLoadBloodsuger if it is null.
        /// </summary>
        private IBSNodeFactory _factory;
        /// <summary>
        /// Null until ClLoadBloodsuger runs and again after logout; any method that calls into it
        /// before then throws NullReferenceException.
        /// </summary>
        private XmlUpdate _xml;

        /// <summary>
        /// Filled together by BuildBSTree and cleared together at logout; Add throws
        /// ArgumentException on a key already present, so no node or element may be registered
        /// twice.
        /// </summary>
        private Dictionary<TBSNode, XmlElement> _dicBloodXmlMatch = new Dictionary<TBSNode, XmlElement>();
        private Dictionary<XmlElement, TBSNode> _dicXmlBloodMatch = new Dictionary<XmlElement, TBSNode>();


        public Bloodsuger() 
        {
            _factory = new BSNodeFactory(this);
        }
        
        /// <summary>
        /// Returns the element's text attribute, or an empty string if the element has none; an
        /// unknown node throws KeyNotFoundException.
        /// </summary>
        public string DcGetCourseSummary(TBSNode node)
        {
            return _dicBloodXmlMatch[node].GetAttribute("text");
        }

        public IBSNodeFactory Factory
        {
            get { return this._factory; }
        }

        /// <summary>
        /// Registers the node with its element in both maps, then handles each child element in
        /// document order. The element passed in for the root is never typed by GetXmlNodeType,
        /// because its node comes from the caller.
        /// </summary>
        private void BuildBSTree(TBSNode parent, XmlElement xmlElement, ref BSModeInfo info) 
        {
            _dicBloodXmlMatch.Add(parent, xmlElement);
            _dicXmlBloodMatch.Add(xmlElement, parent);
            
            TBSNode childNode;
            Pair<TBSNode, TBSNode> newBorn;
            //开始递归建树
            foreach(XmlElement child in xmlElement.ChildNodes)
            {
                // The foreach casts every child to XmlElement, so a text or comment child throws
                // InvalidCastException. Type, header, unread count and the three flags all come
                // from the child's name and attributes. An unknown element name throws and
                // abandons the whole load.
                childNode = _factory.
                    CreateBloodsugerNodeActor(GetXmlNodeType(child), GetXmlNodeHeader(child),
                    GetUnreadCnt(child), IsRedCross(child), IsSynchronizable(child), IsNoticable(child));
                // first holds the new child and second its parent; Test reads the pair in that
                // order when indenting.
                newBorn.first = childNode;
                newBorn.second = parent;
                info.BSUpdateInfo.NewBorn.Add(newBorn);

                // Recursing right after adding the pair puts each parent's pair before all of its
                // descendants' pairs. For learn, then course, then CourseNotice, the list becomes
                // (course, root) followed by (CourseNotice, course).
                BuildBSTree(childNode, child, ref info);
            }
            
                
        }


        /// <summary>
        /// True only for the exact value "true"; "True" or a missing attribute, which reads as an
        /// empty string, gives false.
        /// </summary>
        private bool IsNoticable(XmlElement xNode)
        {
            if (xNode.GetAttribute("IsNoticable").Equals("true"))
                return true;
            return false;
        }

        /// <summary>
        /// Same exact-"true" rule, applied to the value DcSetCourseSynchronizable writes.
        /// </summary>
        private bool IsSynchronizable(XmlElement xNode)
        {
            if (xNode.GetAttribute("IsSynchronizable").Equals("true"))
                return true;
            return false;
        }

        /// <summary>
        /// True only when color is exactly "red"; any other value, including none, gives false.
        /// </summary>
        private bool IsRedCross(XmlElement xNode)
        {
            if (xNode.GetAttribute("color").Equals("red"))
                return true;
            return false;
                
        }

        /// <summary>
        /// Returns 0 for every element without reading it.
        /// </summary>
        private int GetUnreadCnt(XmlElement xNode)
        {
            return 0;
        }

        /// <summary>
        /// Prefers title and falls back to text; with neither attribute the header is an empty
        /// string.
        /// </summary>
        private string GetXmlNodeHeader(XmlElement xNode)
        {
            if (xNode.HasAttribute("title"))
                return xNode.GetAttribute("title");
            else
                return xNode.GetAttribute("text");
        }

        /// <summary>
        /// Matches element names case-sensitively. notice, document and assignment become COURSEOBJ
        /// leaves. The three Course grouping tags become SUBFOLDER, course becomes COURSE and learn
        /// becomes BLOODSUGER.
        /// </summary>
        private BSNodeType GetXmlNodeType(XmlElement xNode)
        {
            BSNodeType type = BSNodeType.BLOODSUGER;
            switch (xNode.Name)
            {
                case "CourseNotice":
                case "CourseDocuments":
                case "CourseAssignments":
                    type = BSNodeType.SUBFOLDER;
                    break;
                case "notice":
                case "document":
                case "assignment":
                    type = BSNodeType.COURSEOBJ;
                    break;
                case "course":
                    type = BSNodeType.COURSE;
                    break;
                case "learn":
                    type = BSNodeType.BLOODSUGER;
                    break;

                // Any other name, a differently cased tag included, prints a console line and
                // throws NotSupportedException, which BuildBSTree does not catch.
                default:
                    Console.WriteLine(">>>>>: Something is wrong with node type!!");
                    throw new NotSupportedException();
            }
            return type;
        }
        
        #region 事件声明
       
        
        /// <summary>
        /// The six events here keep their handlers in private delegate fields through explicit add
        /// and remove accessors. No code in this class invokes any of them.
        /// </summary>
        private EventHandler<OfflineUploadArgs> _eventhandler_onDetectPendingOfflineUpload;

        public event EventHandler<OfflineUploadArgs> OnDetectPendingOfflineUpload
        {
            add { _eventhandler_onDetectPendingOfflineUpload += value; }
            remove { _eventhandler_onDetectPendingOfflineUpload -= value; }
        }



        private EventHandler<RemindersArgs> _eventhandler_onShowReminder;
        public event EventHandler<RemindersArgs> OnShowReminder
        {
            add { _eventhandler_onShowReminder += value; }
            remove { _eventhandler_onShowReminder -= value; }
        }

        private EventHandler<BSNodeArgs> _eventhandler_onDisableAbortSynchronize;
        public event EventHandler<BSNodeArgs> OnDisableAbortSynchronize
        {
            add { _eventhandler_onDisableAbortSynchronize += value; }
            remove { _eventhandler_onDisableAbortSynchronize -= value; }
        }

        private EventHandler<BSNodeArgs> _eventhandler_onDisableAbortDownload;
        public event EventHandler<BSNodeArgs> OnDisableAbortDownload
        {
            add { _eventhandler_onDisableAbortDownload += value; }
            remove { _eventhandler_onDisableAbortDownload -= value; }
        }

        private EventHandler<BSNodeArgs> _eventhandler_onItemDownloaded;

        public event EventHandler<BSNodeArgs> OnItemDownloaded
        {
            add { _eventhandler_onItemDownloaded += value; }
            remove { _eventhandler_onItemDownloaded -= value; }
        }

        private EventHandler<BSNodeArgs> _eventhandler_onItemStartDownload;

        public event EventHandler<BSNodeArgs> OnItemStartDownload
        {
            add { _eventhandler_onItemStartDownload += value; }
            remove { _eventhandler_onItemStartDownload -= value; }
        }

        #endregion


        #region 数据修改接口
        /// <summary>
        /// Writes "true" or "false" through _xml on the node's element; these are the same strings
        /// IsNoticable accepts when a tree is next built.
        /// </summary>
        public void DcSetCourseNoticable(TBSNode node, bool value)
        {
            if (value)
                _xml.SetAttributeForNode(_dicBloodXmlMatch[node], "IsNoticable", "true");
            else
                _xml.SetAttributeForNode(_dicBloodXmlMatch[node], "IsNoticable", "false");
        }

        /// <summary>
        /// Same pattern as DcSetCourseNoticable, for the IsSynchronizable attribute.
        /// </summary>
        public void DcSetCourseSynchronizable(TBSNode node, bool value)
        {
            if (value)
                _xml.SetAttributeForNode(_dicBloodXmlMatch[node], "IsSynchronizable", "true");
            else
                _xml.SetAttributeForNode(_dicBloodXmlMatch[node], "IsSynchronizable", "false");        
        }


        /// <summary>
        /// Only COURSEOBJ nodes found in the map yield details, and the element name picks the
        /// detail kind. Any other node, including a COURSEOBJ with another tag, returns false with
        /// null. Fields are copied straight from attributes, so absent ones arrive as empty
        /// strings.
        /// </summary>
        public BooleanArgs<BSDetailObject> ClGetCourseNodeDetail(TBSNode node, BackgroundWorker worker, DoWorkEventArgs e)
        {
            XmlElement xNode;
            BSDetailObject detail;
            if (node.Type == BSNodeType.COURSEOBJ)
            {
                if (!this._dicBloodXmlMatch.ContainsKey(node))
                    return new BooleanArgs<BSDetailObject>(false, null);
                xNode = this._dicBloodXmlMatch[node];
                if (xNode.Name.Equals("notice"))
                {
                    detail = new BSDetailObject(BSObjectType.NOTICE);
                    detail.NoticeHeader = xNode.GetAttribute("text");
                    detail.NoticeText = xNode.GetAttribute("NoticeText");
                    detail.NoticeAuthor = xNode.GetAttribute("author");
                    detail.NoticeTime = xNode.GetAttribute("time");
                    return new BooleanArgs<BSDetailObject>(true, detail);
                }
                else if (xNode.Name.Equals("assignment"))
                {
                    detail = new BSDetailObject(BSObjectType.HOMEWORK);
                    detail.HMTitle = xNode.GetAttribute("text");
                    detail.HMStartDate = xNode.GetAttribute("startDate");
                    detail.HMDueDate = xNode.GetAttribute("dueDate");
                    // Compares today, formatted as zero-padded year-month-day, with dueDate as
                    // plain strings; this orders correctly only if dueDate uses the same format. A
                    // due date equal to today still counts as uploadable. An empty dueDate
                    // compares less than today, so the assignment is not uploadable.
                    string today = DateTime.Now.ToString("yyyy-MM-dd");
                    if (today.CompareTo(detail.HMDueDate) <= 0)
                        detail.HMIsUploadable = true;
                    else
                        detail.HMIsUploadable = false;
                    detail.HMStatus = xNode.GetAttribute("status");
                    // Counts as uploaded only when the status text contains the substring "已经";
                    // any other status, or none, gives false.
                    if(detail.HMStatus.Contains("已经"))
                        detail.HMIsUploaded = true;
                    else
                        detail.HMIsUploaded = false;
                    detail.HMUploadFileSize = xNode.GetAttribute("size");
                    detail.HMSpec = xNode.GetAttribute("assignSpec");
                    detail.HMAttachFileName = xNode.GetAttribute("assignAttach");
                    detail.HMAttachFileUrl = xNode.GetAttribute("assignAttachUrl");
                    // An empty or absent assignAttachUrl means no attachment.
                    if(detail.HMAttachFileUrl.Equals(""))
                        detail.HMAttachFileExist = false;
                    else
                        detail.HMAttachFileExist = true;
                    detail.HMUploadText = xNode.GetAttribute("assignUploadText");
                    detail.HMUploadFileName = xNode.GetAttribute("assignUploadAttach");
                    detail.HMUploadFileUrl = xNode.GetAttribute("assignUploadAttachUrl");
                    detail.HMEvalTeacher = xNode.GetAttribute("EvalTeacher");
                    detail.HMEvalDate = xNode.GetAttribute("EvalDate");
                    detail.HMEvalScore = xNode.GetAttribute("EvalScore");
                    detail.HMEvalText = xNode.GetAttribute("EvalText");
                    detail.HMEvalFileName = xNode.GetAttribute("EvalFileName");
                    detail.HMEvalFileUrl = xNode.GetAttribute("EvalFileUrl");
                    // Same emptiness test, applied to the evaluation file URL.
                    if(detail.HMEvalFileUrl.Equals(""))
                        detail.HMEvalFileExist = false;
                    else
                        detail.HMEvalFileExist = true;

                    return new BooleanArgs<BSDetailObject>(true, detail);
                }
                else if (xNode.Name.Equals("document"))
                {
                    detail = new BSDetailObject(BSObjectType.COURSEWARE);
                    // Documents take their title from title but their file name from text.
                    detail.CWTitle = xNode.GetAttribute("title");
                    detail.CWDescript = xNode.GetAttribute("description");
                    detail.CWFileSize = xNode.GetAttribute("size");
                    detail.CWUploadTime = xNode.GetAttribute("time");
                    detail.CWFileUrl = xNode.GetAttribute("url");
                    detail.CWFileName = xNode.GetAttribute("text");
                    return new BooleanArgs<BSDetailObject>(true, detail);
                }
                else
                {
                    return new BooleanArgs<BSDetailObject>(false, null);
                }
            }
            else
            {
                return new BooleanArgs<BSDetailObject>(false, null);
            }
        }

        /// <summary>
        /// Every call throws NotSupportedException.
        /// </summary>
        public void DcAbortGetCourseNodeDetail()
        {
            throw new NotSupportedException();
        }

        public IList<TBSNode> DcIgnoreNotice(TBSNode node, bool value)
        {

            throw new NotSupportedException();
        }

        /// <summary>
        /// Marks the node's whole subtree as read or unread, then walks up its ancestors. It
        /// returns the nodes of every changed element: first the subtree elements in the order
        /// SetAttributeForTreeAndReturn adds them, then the ancestors bottom-up.
        /// </summary>
        public IList<TBSNode> DcMarkRead(TBSNode node, bool value)
        {
            List<TBSNode> result = new List<TBSNode>();
            List<XmlElement> modified = new List<XmlElement>();
            //如果需要把所有的结点标记为已读
            if (value)
            {
                //先设置所有的叶子结点
                XmlElement xNode = this._dicBloodXmlMatch[node];
                this._xml.SetAttributeForTreeAndReturn(xNode, GlobalVariants.ISREAD, GlobalVariants.TRUE, modified);
                //逐个的更新父结点
                while (this._dicXmlBloodMatch[xNode].Type != BSNodeType.COURSE && this._dicXmlBloodMatch[xNode].Type != BSNodeType.BLOODSUGER)
                {
                    // The loop tests the type of the element being left, so marking as read climbs
                    // at most to the course and never marks the root. For a notice under
                    // CourseNotice under course, CourseNotice is marked if none of its children is
                    // "false". Then course is marked if none of its groups is "false". The walk
                    // then ends because course is COURSE.
                    xNode = (XmlElement)xNode.ParentNode;
                    XmlNodeList childrenList = xNode.ChildNodes;
                    bool allChildrenIsRead = true;
                    //逐个检查所有的孩子结点是否都已读
                    foreach(XmlNode child in childrenList)
                    {
                        XmlElement childEle = (XmlElement)child;
                        // Only the exact string "false" counts as unread; a child with no IsRead
                        // attribute counts as read.
                        if (childEle.GetAttribute(GlobalVariants.ISREAD).Equals(GlobalVariants.FALSE))
                        {
                            allChildrenIsRead = false;
                            break;
                        }
                    }
                    //如果孩子数组里面只要有一个孩子是False，那么久跳出循环
                    if (!allChildrenIsRead)
                        break;
                    //所有孩子结点都已读，那么就更新该父结点，并添加到修改列表之中
                    this._xml.SetAttributeForNode(xNode, GlobalVariants.ISREAD, GlobalVariants.TRUE);
                    // Each ancestor changed here is recorded so that its node is also returned.
                    modified.Add(xNode);
                }
                
            }
            else
            {
                //先设置本身结点
                XmlElement xNode = this._dicBloodXmlMatch[node];
                this._xml.SetAttributeForTreeAndReturn(xNode, GlobalVariants.ISREAD, GlobalVariants.FALSE, modified);
                //向上逐个更新父结点,直到父节点不是true然后退出
                while (this._dicXmlBloodMatch[xNode].Type != BSNodeType.BLOODSUGER)
                {
                    // Marking as unread climbs until it has left a BLOODSUGER element, so it can
                    // reach and change the root. It stops at the first ancestor whose IsRead is
                    // not exactly "true". For a notice under a read CourseNotice under an unread
                    // course, the notice's subtree and CourseNotice change, and the walk stops at
                    // course.
                    xNode = (XmlElement)xNode.ParentNode;
                    if(!xNode.GetAttribute(GlobalVariants.ISREAD).Equals(GlobalVariants.TRUE))
                        break;
                    this._xml.SetAttributeForNode(xNode, GlobalVariants.ISREAD, GlobalVariants.FALSE);
                    modified.Add(xNode);
                }
            }
            // Translates the modified elements back to nodes through the reverse map, keeping
            // their order.
            for (int i = 0; i < modified.Count; i++)
                result.Add(_dicXmlBloodMatch[modified[i]]);
            return result;
        }
        /// <summary>
        /// Same string comparison as in ClGetCourseNodeDetail: uploadable through the due date
        /// itself, and false when dueDate is empty.
        /// </summary>
        public bool DcUploadable(TBSNode node)
        {
            string s_DueDate = _dicBloodXmlMatch[node].GetAttribute("dueDate");
            string s_Now = DateTime.Now.ToString("yyyy-MM-dd");
            return s_Now.CompareTo(s_DueDate) <= 0;
        }
        /// <summary>
        /// Sets the two offline attributes directly on the element rather than through
        /// _xml.SetAttributeForNode, as the Dc setters above do; existing values are overwritten.
        /// </summary>
        public void DcMarkOfflineUpload(TBSNode node, string filePath, string description)
        { 
            this._dicBloodXmlMatch[node].SetAttribute(GlobalVariants.OFFLINEFILEPATH, filePath);
            this._dicBloodXmlMatch[node].SetAttribute(GlobalVariants.OFFLINEDESCRIPTION,description);
        }

        public void DcAbortSynchronizeCourse(TBSNode node)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Empty body; returns without effect.
        /// </summary>
        public void DcAbortDownloadCourse(TBSNode node)
        {
           
            
        }
        #endregion

        #region 各种任务
        /// <summary>
        /// The order of steps matters. A fresh XmlUpdate is made, and the factory is recreated if
        /// logout cleared it. LoadXML must return 1, or the call fails with a null value. Then the
        /// root node is made, the local XML is updated, and the tree is built from the XML root.
        /// The mode argument, worker and e are ignored, and LOGIN is used for both the root and the
        /// returned info.
        /// </summary>
        public BooleanArgs<BSModeInfo> ClLoadBloodsuger(string username, string password, CourseDisplayMode mode, BackgroundWorker worker, DoWorkEventArgs e)
        {
            this._xml = new XmlUpdate();
            if (_factory == null)
                _factory = new BSNodeFactory(this);
            if (_xml.LoadXML(username, password) != 1)
                return new BooleanArgs<BSModeInfo>(false, null);
            TBSNode rootNode = _factory.GetBloodsugerTreeActor(CourseDisplayMode.LOGIN);
            
            _xml.UpdateLocalXml();
            
            BSModeInfo info = new BSModeInfo(CourseDisplayMode.LOGIN, new BSUpdateInfo(), "Log");
            // NewBorn ends up with one (child, parent) pair for each element below the XML root.
            BuildBSTree(rootNode, _xml.GetRoot(), ref info);
            return new BooleanArgs<BSModeInfo>(true, info);
        }

        /// <summary>
        /// Until the next ClLoadBloodsuger, methods using _xml throw NullReferenceException and
        /// node lookups throw KeyNotFoundException. A second call throws because _xml is already
        /// null. A successful call returns true.
        /// </summary>
        public BooleanArgs<string> ClLougoutBloodsuger(BackgroundWorker worker, DoWorkEventArgs e)
        {
            //关闭XML
            _xml.Clean();
            _xml = null;
            //关闭转换树
            _dicBloodXmlMatch.Clear();
            _dicXmlBloodMatch.Clear();
            _factory = null;
            return new BooleanArgs<string>(true, "Logout success!");

        }

        /// <summary>
        /// The reply goes to the element's url attribute. With a null filePath only the description
        /// is sent; the outer flag reports that reply's success, while the inner info is false with
        /// the same message either way. Otherwise the file must exist, and only a successful
        /// ReplyHomeworkWithFile returns true.
        /// </summary>
        public BooleanArgs<BSUploadInfo> ClUploadFile(TBSNode node, string filePath, string description, BackgroundWorker worker, DoWorkEventArgs e)
        {
            string url=_dicBloodXmlMatch[node].GetAttribute(GlobalVariants.HMURL);
            if (filePath == null)
            {
                if (_xml.ReplyHomeworkWithoutFile(url, description))
                    return new BooleanArgs<BSUploadInfo>(true, new BSUploadInfo(false, "No file to upload!"));
                else
                    return new BooleanArgs<BSUploadInfo>(false, new BSUploadInfo(false, "No file to upload!"));
            }      
                
            if (!System.IO.File.Exists(filePath))
                return new BooleanArgs<BSUploadInfo>(false, new BSUploadInfo(false, "File not found!"));
            if (!_xml.ReplyHomeworkWithFile(url, description, filePath))
                return new BooleanArgs<BSUploadInfo>(false, new BSUploadInfo(false, "Upload failed!"));
            
            return new BooleanArgs<BSUploadInfo>(true, new BSUploadInfo(true, "Upload success!"));
        }

        /// <summary>
        /// Returns failure with null update info for every mode.
        /// </summary>
        public BooleanArgs<BSModeInfo> ClSetCourseDisplayMode(CourseDisplayMode mode, BackgroundWorker worker, DoWorkEventArgs e)
        {
            return new BooleanArgs<BSModeInfo>(false, new BSModeInfo(mode, null, "Connection Reset."));
        }

        public BooleanArgs<BSUploadInfo[]> ClOfflineUpload(IList<TBSNode> nodes, BackgroundWorker worker, DoWorkEventArgs e)
        {
            throw new NotSupportedException();
        }

        public BooleanArgs<string> ClStartBackgroundMonitor(BackgroundWorker worker, System.ComponentModel.DoWorkEventArgs e)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Downloads each qualifying leaf under the node that is not yet downloaded and adds its
        /// node to Modified. The first failed download returns false, and Modified then holds only
        /// the nodes completed before it.
        /// </summary>
        public BooleanArgs<BSUpdateInfo> ClDownloadCourse(TBSNode node, BackgroundWorker worker, DoWorkEventArgs e)
        {
            BSUpdateInfo result = new BSUpdateInfo();
            List<XmlElement> l = this._xml.GetLeafNodes(this._dicBloodXmlMatch[node]);
            foreach (XmlElement ele in l)
            {
                //只有课程文件和带附件的作业需要下载
                if (!ele.Name.Equals("document") && (!ele.Name.Equals("assignment") || ele.GetAttribute("assignAttachUrl").Equals("")))
                    continue;
                if (!this._xml.IsDownloaded(ele))
                {
                    if (_xml.DownloadNode(ele))
                        result.Modified.Add(this._dicXmlBloodMatch[ele]);
                    else
                    {
                        result.Log = "Download failed!";
                        return new BooleanArgs<BSUpdateInfo>(false, result);
                    }
                }
            }
            return new BooleanArgs<BSUpdateInfo>(true, result);
        }

        public BooleanArgs<BSUpdateInfo> ClSynchronizeAll(BackgroundWorker worker, System.ComponentModel.DoWorkEventArgs e)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Fails with an empty string if the node is unknown or its download path is not an
        /// existing file. Otherwise it opens the file with explorer.exe, with the path quoted so
        /// that spaces survive.
        /// </summary>
        public BooleanArgs<string> ClExternOpenLocalFile(TBSNode node, BackgroundWorker worker, System.ComponentModel.DoWorkEventArgs e)
        {
            if (!_dicBloodXmlMatch.ContainsKey(node))
            { 
                return new BooleanArgs<string>(false,"");
            }
            XmlElement ele = _dicBloodXmlMatch[node];
            string path=_xml.GetNodeDownLoadFilePath(ele);
            if (System.IO.File.Exists(path))
            {
                System.Diagnostics.Process.Start(@"explorer.exe", "\"" + path + "\"");
                return new BooleanArgs<string>(true,"");
            }
            return new BooleanArgs<string>(false, "");

        }

        /// <summary>
        /// Same opening as ClExternOpenLocalFile, for any path that already exists.
        /// </summary>
        public BooleanArgs<string> ClExternOpenNormalFile(string filePath, BackgroundWorker worker, System.ComponentModel.DoWorkEventArgs e)
        {
            if (System.IO.File.Exists(filePath))
            {
                System.Diagnostics.Process.Start(@"explorer.exe", "\"" + filePath + "\"");
                return new BooleanArgs<string>(true,"");
            }
            return new BooleanArgs<string>(false,"");
        }


        /// <summary>
        /// Splits savePath at its last backslash, so C:\d\a.pdf gives the folder C:\d and the name
        /// a.pdf. A path without a backslash gives index -1, and Substring throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public BooleanArgs<string> ClSaveAsFile(string url,string savePath,System.ComponentModel.BackgroundWorker worker, System.ComponentModel.DoWorkEventArgs e)
        {
            string dir, fName;
            int index = savePath.LastIndexOf("\\");
            dir = savePath.Substring(0, index);
            fName = savePath.Substring(index + 1);

            int result; 
            result=this._xml.download(url,dir,fName);

            // download's result selects the outcome: 1 is success, 0 means the file already
            // exists, and any other value is an error.
            if (result==1)
            {
                return new BooleanArgs<string>(true,"下载成功");
            }

            if (result == 0)
            {
                return new BooleanArgs<string>(false, "文件已存在");
            }
            else
            {
                return new BooleanArgs<string>(false, "下载出错");
            }
        }


        /// <summary>
        /// A non-COURSE node fails with null; a COURSE node succeeds with a newly constructed
        /// ReportObject and no further work.
        /// </summary>
        public BooleanArgs<ReportObject> ClGetCourseReport(TBSNode node, BackgroundWorker worker, System.ComponentModel.DoWorkEventArgs e)
        {
            if (node.Type != BSNodeType.COURSE)
            {
                return new BooleanArgs<ReportObject>(false, null);
            }

            ReportObject result=new ReportObject();    
            
           return new BooleanArgs<ReportObject>(true, result);
            
        }

        /// <summary>
        /// Returns failure with null for every node.
        /// </summary>
        public BooleanArgs<ReportObject> ClGetGeneralReport(TBSNode node, BackgroundWorker worker, DoWorkEventArgs e)
        {
            return new BooleanArgs<ReportObject>(false, null);
        }

        #endregion

        #region OBSOLETE INTERFACE

        /// <summary>
        /// The Gc methods in this region have empty bodies and change nothing.
        /// </summary>
        public void GcSetCourseDisplayMode(CourseDisplayMode mode)
        {
        }

        public void GcSynchronizeCourse(TBSNode node)
        {
        }

        public void GcSynchronizeAll()
        {
        }

        public void GcOfflineUpload(IList<TBSNode> nodes)
        {
        }

        public void GcSaveAsFile(string filePath)
        {
        }

        public void GcDownloadCourse(TBSNode node)
        {
        }

        #endregion
    }
}
