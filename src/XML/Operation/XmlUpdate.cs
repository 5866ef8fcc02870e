/*
 * Logs into the course site with a form POST, scrapes the course list and each course's notices,
 * documents and assignments with regular expressions into an in-memory XmlDocument, and merges
 * that tree into a per-user XML file on disk. LoadXML must run first: it calls loginLearn, which
 * fills cookieContainer and cookieHeader, then builds the WebClient with that cookie and calls
 * addCourseNotice, addCourseDoc and addCourseAssign for each course. UpdateLocalXml then loads or
 * creates the local file, marks matching nodes with IsChecked through CmpSubTree, imports
 * unmatched new nodes, drops unmarked old ones and saves. The remaining public methods work on the
 * merged local tree: they set attributes and save at once, derive download paths from a leaf's
 * category and course, download files, and post homework replies through the shared
 * cookieContainer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.IO;
using System.Net;
using System.Web;
using System.Xml;
using System.Text.RegularExpressions;
using System.Collections;
using System.Linq;

namespace SystemCore.XML.Operation
{
    class XmlUpdate
    {
        /// <summary>
        /// Capacity of the parallel courseName and courseId arrays; LoadXML writes one slot per
        /// regex match, so at most this many courses can be stored.
        /// </summary>
        private const int MaxCourseNum = 100;
        /// <summary>
        /// Set by LoadXML only after loginLearn returns 1; LoadLocalXmlDoc derives the local file
        /// name from it.
        /// </summary>
        private string userName = "";
        private string passWord = "";
        /// <summary>
        /// Shared cookie jar: the login reply's cookies land here, and download, GetWebPage and
        /// both reply methods attach it to their own requests.
        /// </summary>
        public CookieContainer cookieContainer = new CookieContainer();
        /// <summary>
        /// Cookie header string read from cookieContainer right after login; LoadXML sends it on
        /// every WebClient request and also stores it on the learn element.
        /// </summary>
        private string cookieHeader = "";
        /// <summary>
        /// Index i here pairs with courseId[i]; the two arrays are filled by separate regex scans
        /// of the same course page.
        /// </summary>
        private string[] courseName = new String[MaxCourseNum];
        private string[] courseId = new String[MaxCourseNum];
        /// <summary>
        /// The on-disk document that UpdateLocalXml merges into and SaveXml writes back.
        /// </summary>
        private XmlDocument _localXmlDoc = new XmlDocument();
        /// <summary>
        /// Created in LoadXML with the login cookie as a header; the three add* methods download
        /// through it, so they only work after LoadXML has logged in.
        /// </summary>
        private WebClient client;
        /// <summary>
        /// Count of course names matched in LoadXML; it bounds the course loop, so any extra course
        /// ids beyond it are ignored.
        /// </summary>
        private int courseSum;
        /// <summary>
        /// Last status from loginLearn or an add* method; LoadXML returns it unchanged when it is
        /// not 1.
        /// </summary>
        private int returnValue;
        /// <summary>
        /// Freshly scraped tree with root "category"; rebuilt on each LoadXML call and read by
        /// UpdateLocalXml.
        /// </summary>
        private XmlDocument xmlDoc;
        /// <summary>
        /// Attribute names IsSameNode skips when comparing nodes; AddExceptionAttr fills it once,
        /// on the first UpdateLocalXml call.
        /// </summary>
        private List<String> _addedAttr = new List<string>();
        /// <summary>
        /// These three lists are appended to by GetNewStuffList and never cleared in this class.
        /// </summary>
        private List<XmlElement> newHomeworkList = new List<XmlElement>();
        private List<XmlElement> newDocumentList = new List<XmlElement>();
        private List<XmlElement> newNoticeList = new List<XmlElement>();
        /// <summary>
        /// Local file name set by LoadLocalXmlDoc; SaveXml and UpdateLocalXml write to it.
        /// </summary>
        private string _localXmlName;
        /// <summary>
        /// First child of the local "category" root after a merge; null until UpdateLocalXml has
        /// run, and GetRoot and SetAttributeForAll use it.
        /// </summary>
        private XmlElement _xmlRoot;
        /// <summary>
        /// Set after the first UpdateLocalXml, so the file is read from disk once and later merges
        /// reuse the in-memory _localXmlDoc.
        /// </summary>
        private bool isLoadedLocalXml = false;

        /// <summary>
        /// Posts the user id and password as a GB2312 URL-encoded form and returns 1 only when the
        /// reply contains the teacher redirect script; any other reply gives -1. Network errors
        /// from GetRequestStream or GetResponse are not caught and reach the caller.
        /// </summary>
        private int loginLearn(string userName, string passWord)
        {
            string url = @"http://learn.tsinghua.edu.cn/use_go.jsp";

            //This is the user information
            string data = "userid=" + HttpUtility.UrlEncode(userName, Encoding.GetEncoding("GB2312")) + //Learn Username
                "&userpass=" + HttpUtility.UrlEncode(passWord, Encoding.GetEncoding("GB2312")) +   //Learn Password
                "&submit1=%B5%C7%C2%BC";    //http encoding of chinese "登录"

            //Encode the user info in ASCII
            byte[] bytesToSend = Encoding.Default.GetBytes(data);

            // First we need to create a WebRequest object.
            // We create a WebRequest object by using the WebRequest's static Create function.
            // If you read the documentation this function can take either an HttpRequest or FileRequest.
            // In our case we create an HttpRequest because we are using HTTP, if we wanted a file, we would have to specify a file:// uri instead of http://
            // Interestingly enough, even the filesystem is treated like a website.
            // Since Web Services are a natural extension of HTTP we use Http to accomplish our task.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            //Set the CookieContainer cookie property before calling a Seb request
            request.CookieContainer = cookieContainer;
            request.ContentType = "application/x-www-form-urlencoded";
            //Please add this!
            request.Accept = "image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, application/x-shockwave-flash, application/msword, application/xaml+xml, application/vnd.ms-xpsdocument, application/x-ms-xbap, application/x-ms-application, */*";
            //Set UserAgent to Mozilla 4.0
            request.UserAgent = @"Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1; .NET CLR 2.0.50727; CIBA; .NET CLR 3.0.04506.30; MAXTHON 2.0)";
            //Set the method to POST
            request.Method = "POST";
            // ContentLength must equal the byte count written below, or the request fails when the
            // stream is closed.
            request.ContentLength = bytesToSend.Length;

            // Write the request bytes into the request stream.
            Stream requestStream = request.GetRequestStream();
            requestStream.Write(bytesToSend, 0, bytesToSend.Length);
            // Closing the request stream completes the body before GetResponse sends the request.
            requestStream.Close();

            // Get the response from the server
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            // Read only after GetResponse, because the session cookies come from the login reply's
            // Set-Cookie headers stored in cookieContainer.
            cookieHeader = request.CookieContainer.GetCookieHeader(new Uri(url));

            // Retrieve the response stream
            Stream stream = response.GetResponseStream();
            // The login reply is decoded with Encoding.Default, unlike the course pages, which are
            // decoded as UTF-8.
            StreamReader reader = new StreamReader(stream, Encoding.Default);

            // The response stream
            string webStream = reader.ReadToEnd();

            reader.Close();
            stream.Close();

            // Navigate user to new URL after successful login
            //<script language="javascript">
            //(Teacher Login Success)
            //	window.location = "/MultiLanguage/lesson/teacher/loginteacher_action.jsp";
            //(Student Login Success)
            //	window.location = "/MultiLanguage/lesson/student/login.jsp?language=cn";
            //</script>
            string success_Login_Teacher = @"window.location = ""/MultiLanguage/lesson/teacher/loginteacher_action.jsp";
            // Success is judged by a plain substring test on the whole reply; a page without that
            // exact redirect line counts as a failed login.
            if (webStream.Contains(success_Login_Teacher))
            {
                return 1;   //login success
            }
            return -1;  //login fail
        }

        #region Helper
        /// <summary>
        /// Strips every newline, tab and carriage return, then turns each &amp;nbsp; into a space;
        /// other spaces are kept, so "\r\n\tA&amp;nbsp;B " becomes "A B ".
        /// </summary>
        private String normalize(String str)
        {
            str = str.Replace("\n", "");
            str = str.Replace("\t", "");
            str = str.Replace("\r", "");
            str = str.Replace("&nbsp;", " ");

            return str;
        }

        #endregion

        #region LOAD from WEB

        /// <summary>
        /// Builds a CourseDocuments element from one course's download page in three regex passes:
        /// tab (layer) names, the first file link inside each layer div, and then one match per
        /// file row. A row whose getfilelink equals the next layer's first link moves layerIndex
        /// on, so every row is tagged with the layer that was started most recently. Example:
        /// layers A and B whose first links are x and y, and rows x, x2, y: x matches x and goes to
        /// A, x2 does not match y and stays in A, y matches y and goes to B.
        /// </summary>
        private int addCourseDoc(XmlElement course, int count)
        {
            String url = @"http://learn.tsinghua.edu.cn/MultiLanguage/lesson/student/download.jsp?course_id=" + courseId[count];

            // The request carries the Cookie header set on client in LoadXML; without it the page
            // would not belong to the logged-in session.
            byte[] returnData = client.DownloadData(url); //这就是网站的源代码内容

            String resultPage = Encoding.UTF8.GetString(returnData);

            // Captures the visible caption of each layer tab into LayerName, dropping any font
            // tags around it.
            String role_layername = "MM_showHideLayers\\('Layer\\d','','show'\\).*?NN_showImage.*?>(?:<font color=.*?>)*(?<LayerName>.*?)(?:</font>)*</td>";
            MatchCollection rulLayers = Regex.Matches(resultPage, role_layername,
                        RegexOptions.IgnoreCase | RegexOptions.Singleline);

            // At most 20 layers are kept; the loop stops at 20, and unused slots stay null.
            String[] layerNames = new String[20];
            int layerIndex = 0;
            foreach (Match ml in rulLayers)
            {
                layerNames[layerIndex] = ml.Groups["LayerName"].Value;
                layerIndex++;
                if (layerIndex >= 20)
                    break;
            }

            // Lazy matching takes only the first getfilelink after each Layer div opens, so each
            // entry is that layer's first file and serves as its start marker.
            String role_IntraName = "<div id=\"Layer\\d\".*?&getfilelink=(.*?)&id=";
            MatchCollection rulIntra = Regex.Matches(resultPage, role_IntraName,
                                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            String[] layerIntraNames = new String[20];
            layerIndex = 0;
            foreach (Match ml in rulIntra)
            {
                layerIntraNames[layerIndex] = ml.Groups[1].Value;
                layerIndex++;
                if (layerIndex >= 20)
                    break;
            }

            // Group 1 is the file link id, group 2 the href, group 3 the title cell, and groups 4
            // to 6 the next three cells, stored below as description, size and time.
            String role_text = "&getfilelink=(.*?)&id=.*?href=\"(.*?)\" >\\s*(.*?)\\s*?</a>" +
                        ".*?align=\"\\w+\">(?:<font color=.*?>)*(.*?)(?:</font>)*</td>" +
                        ".*?align=\"\\w+\">(?:<font color=.*?>)*(.*?)(?:</font>)*</td>" +
                        ".*?align=\"\\w+\">(?:<font color=.*?>)*(.*?)(?:</font>)*</td>";
            MatchCollection al = Regex.Matches(resultPage, role_text,
                                RegexOptions.IgnoreCase | RegexOptions.Singleline);

            // The fixed "text" label and the page URL identify this category node when trees are
            // compared in IsSameNode.
            XmlElement courseDoc = xmlDoc.CreateElement("CourseDocuments");
            courseDoc.SetAttribute("text", "课程文件");
            courseDoc.SetAttribute("url", url);
            layerIndex = 0;
            foreach (Match m in al)
            {
                XmlElement child = xmlDoc.CreateElement("document");
                String title = "";
                // A title wrapped in font markup is stored as red with the inner text of its first
                // font match; a plain title is stored as black and used as it is.
                if (m.Groups[3].Value.Contains("font"))
                {
                    //color is red
                    child.SetAttribute("color", "red");
                    String title_role = "(<font color=.*?>)(.*?)(</font>)";
                    MatchCollection titles = Regex.Matches(m.Groups[3].Value, title_role,
                            RegexOptions.IgnoreCase | RegexOptions.Singleline);

                    foreach (Match n in titles)
                    {
                        title = n.Groups[2].Value;
                        break;
                    }
                }
                else
                {
                    child.SetAttribute("color", "black");
                    title = m.Groups[3].Value;
                }

                // The first row must equal layerIntraNames[0] so that layerIndex is at least 1
                // when layerNames[layerIndex - 1] is read below.
                if (m.Groups[1].Value.Equals(layerIntraNames[layerIndex]))
                {
                    layerIndex++;
                }

                // "text" holds the getfilelink value, not the title; GetNodeDownLoadFilePath later
                // uses it as the file name for documents.
                child.SetAttribute("text", normalize(m.Groups[1].Value));
                child.SetAttribute("layer", layerNames[layerIndex - 1]);
                // The href is relative to the site, so the host is prefixed here; DownloadNode
                // later fetches this URL.
                child.SetAttribute("url", "http://learn.tsinghua.edu.cn" + m.Groups[2].Value);
                child.SetAttribute("title", normalize(title));
                // The description is stored raw, while size and time go through normalize.
                child.SetAttribute("description", m.Groups[4].Value);
                child.SetAttribute("size", normalize(m.Groups[5].Value));
                child.SetAttribute("time", normalize(m.Groups[6].Value));

                courseDoc.AppendChild(child);
            }
            course.AppendChild(courseDoc);

            // Returns 1 on every path that completes; download or parse failures come out as
            // exceptions instead.
            return 1;
        }

        /// <summary>
        /// Builds a CourseNotice element from the notice list, then downloads each notice's own
        /// page to get its body, so a course with n notices costs n + 1 requests.
        /// </summary>
        private int addCourseNotice(XmlElement course, int count)
        {
            XmlElement courseNotice = xmlDoc.CreateElement("CourseNotice");
            courseNotice.SetAttribute("text", "课程公告");

            // notice list
            String noticeUrl = @"http://learn.tsinghua.edu.cn/MultiLanguage/public/bbs/getnoteid_student.jsp?course_id=" + courseId[count];
            courseNotice.SetAttribute("url", noticeUrl);

            byte[] returnData = client.DownloadData(noticeUrl);
            String resultPage = Encoding.UTF8.GetString(returnData);

            // Group 1 is the notice id, group 2 the title cell (which may hold font markup), group
            // 3 the author and group 4 the time.
            string role = "bbs_type=课程公告&id=(\\d+)&course_id=\\d+'>(.*?)</a>.*?</td>" +
                ".*?<td width='\\d+%' align='\\w+' height=\\d+>(.*?)</td>" +
                ".*?<td width='\\d+%' align='\\w+' height=\\d+>(.*?)</td>";
            MatchCollection r = Regex.Matches(resultPage, role,
                RegexOptions.IgnoreCase | RegexOptions.Singleline);

            foreach (Match m in r)
            {
                XmlElement child = xmlDoc.CreateElement("notice");
                #region color
                String title = "";
                if (m.Groups[2].Value.Contains("font"))
                {
                    //color is red
                    child.SetAttribute("color", "red");
                    String title_role = "(<font color=.*?>)(.*?)(</font>)";
                    MatchCollection titles = Regex.Matches(m.Groups[2].Value, title_role,
                            RegexOptions.IgnoreCase | RegexOptions.Singleline);

                    foreach (Match n in titles)
                    {
                        title = n.Groups[2].Value;
                        break;
                    }
                }
                else
                {
                    child.SetAttribute("color", "black");
                    title = m.Groups[2].Value;
                }
                #endregion

                // attributes below
                child.SetAttribute("text", normalize(title));

                #region noticeUrl
                // The detail URL is rebuilt from the notice id and this course's id instead of
                // reusing the href from the list.
                String noticeRoleUrl = "http://learn.tsinghua.edu.cn/MultiLanguage/public/bbs/note_reply.jsp?" +
                "bbs_type=%E8%AF%BE%E7%A8%8B%E5%85%AC%E5%91%8A&id=" + m.Groups[1].Value
                + "&course_id=" + courseId[count];
                // Turns any HTML-escaped ampersands into literal ones before the URL is stored and
                // fetched.
                noticeRoleUrl = noticeRoleUrl.Replace("&amp;", "&");

                child.SetAttribute("url", noticeRoleUrl);
                #endregion

                child.SetAttribute("author", normalize(m.Groups[3].Value));
                child.SetAttribute("time", normalize(m.Groups[4].Value));

                #region NoticeText
                byte[] noticeData = client.DownloadData(noticeRoleUrl);
                String NoticeHtml = Encoding.UTF8.GetString(noticeData);
                String noticeText = "";
                // A page that does not match leaves noticeText empty, because a failed Match
                // yields an empty group value; the catch covers ArgumentException from the Regex
                // call.
                try
                {
                    noticeText = Regex.Match(NoticeHtml, ">正文</td>\\s*?<td width=\"87%\" class=\"tr_l2\" colspan=\"3\" >(.*?)\\s*?</td>\\s*?" +
                        "</tr>\\s*?<tr>\\s*?<td class=\"info_b\" colspan=\"4\"><img src=\"/img/spacer.gif\" /></td>",
                        RegexOptions.Singleline).Groups[1].Value;
                }
                catch (ArgumentException)
                {

                }
                // Here &nbsp; is dropped entirely, whereas normalize turns it into a space.
                child.SetAttribute("NoticeText", noticeText.Replace("&nbsp;", ""));
                #endregion

                courseNotice.AppendChild(child);
            }
            course.AppendChild(courseNotice);
            return 1;
        }

        /// <summary>
        /// Builds a CourseAssignments element from the assignment list, and for each row fetches
        /// the detail page (spec and attachments) and the view page (grading), so n assignments
        /// cost 2n + 1 requests.
        /// </summary>
        private int addCourseAssign(XmlElement course, int count)
        {
            XmlElement courseAssign = xmlDoc.CreateElement("CourseAssignments");
            courseAssign.SetAttribute("text", "课程作业");

            String url = @"http://learn.tsinghua.edu.cn/MultiLanguage/lesson/student/hom_wk_brw.jsp?course_id=" + courseId[count];
            courseAssign.SetAttribute("url", url);

            // assign list
            byte[] returnData = client.DownloadData(url);
            String resultPage = Encoding.UTF8.GetString(returnData);

            // Group 1 is the id and group 2 the rec_id, both needed to rebuild the detail and view
            // URLs; group 3 is the title, groups 4 and 5 the start and due dates, group 6 the
            // status cell and group 7 the size cell.
            string role = "hom_wk_detail.jsp\\?id=(\\d+)&course_id=\\d+&rec_id=(.*?)>(?:<font color=.*?>)*(.*?)(?:</font>)*</a></td>" +
                        ".*?<td.*?>(.*?)</td>.*?<td.*?>(.*?)</td>.*?<td.*?>(.*?)</td>.*?<td.*?>(.*?)</td>";
            MatchCollection r = Regex.Matches(resultPage, role,
                RegexOptions.IgnoreCase | RegexOptions.Singleline);

            foreach (Match m in r)
            {
                XmlElement child = xmlDoc.CreateElement("assignment");
                child.SetAttribute("text", normalize(m.Groups[3].Value));
                String _url = @"http://learn.tsinghua.edu.cn/MultiLanguage/lesson/student/hom_wk_detail.jsp?id=" + m.Groups[1].Value + "&course_id=" + courseId[count] + "&rec_id=" + m.Groups[2].Value;

                child.SetAttribute("url", _url);
                child.SetAttribute("startDate", normalize(m.Groups[4].Value));
                child.SetAttribute("dueDate", normalize(m.Groups[5].Value));

                #region check commited or not
                // The status cell is reduced to one of two fixed labels by a substring test, so
                // extra markup in the cell does not change the stored value.
                if (m.Groups[6].Value.Contains("已经提交"))
                {
                    //commited
                    child.SetAttribute("status", "已经提交");
                }
                else
                {
                    //NOT commited
                    child.SetAttribute("status", "尚未提交");
                }
                #endregion

                #region size of the file
                // Takes the first, shortest run ending in B or b (IgnoreCase): for "3.1MB" the
                // value is "3.1MB". A cell with no B at all leaves the size attribute unset.
                MatchCollection sizes = Regex.Matches(m.Groups[7].Value, "(.*?B)", RegexOptions.IgnoreCase);
                foreach (Match mSize in sizes)
                {
                    child.SetAttribute("size", mSize.Value);
                    break;
                }
                #endregion

                #region URL of the assignment
                byte[] returnDateChild = client.DownloadData(_url);

                // The detail page is decoded with Encoding.Default, while the list and view pages
                // use UTF-8.
                String resultPageChild = Encoding.Default.GetString(returnDateChild);

                // Captures four groups: the assignment spec textarea, the attachment cell, the
                // submitted text textarea and the submitted attachment cell.
                String roleChild = "class=\"title\"> 作业说明</td>\\s*?<td.*?wrap=VIRTUAL>(.*?)</textarea>" +
                                    ".*?class=\"title\"> 作业附件</td>\\s*?<td class=\"tr_2\">(.*?)</td>" +
                                    ".*?class=\"title\"> 上交作业内容</td>\\s*?.*?wrap=VIRTUAL>(.*?)</textarea></td>" +
                                    ".*?class=\"title\">上交作业附件</td>\\s*?<td class=\"tr_2\">(.*?)</td>";
                MatchCollection m1 = Regex.Matches(resultPageChild, roleChild,
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);

                // When the detail page does not match, the four attachment attributes are set to
                // "", but assignSpec and assignUploadText are not set at all.
                if (m1.Count > 0)
                {
                    Match m2 = m1[0];
                    child.SetAttribute("assignSpec", m2.Groups[1].Value);

                    // The greedy (.*) takes the link text up to the last </a> in the cell, and
                    // group 1 holds the relative href.
                    String roleChildChild = "href=\"(.*?)\">(.*)</a>";
                    String assignAttach = m2.Groups[2].Value;
                    // A cell without an href means there is no attachment, so both attributes are
                    // set to "" rather than left missing.
                    if (assignAttach.Contains("href"))
                    {
                        MatchCollection mAssignAttach = Regex.Matches(assignAttach, roleChildChild, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                        Match mFile = mAssignAttach[0];
                        child.SetAttribute("assignAttach", normalize(mFile.Groups[2].Value));
                        // Prefixed with the host because the href is relative; DownloadNode
                        // fetches assignAttachUrl, and GetNodeDownLoadFilePath names the saved
                        // file after assignAttach.
                        child.SetAttribute("assignAttachUrl", @"http://learn.tsinghua.edu.cn" + mFile.Groups[1].Value);
                    }
                    else
                    {
                        child.SetAttribute("assignAttach", "");
                        child.SetAttribute("assignAttachUrl", "");
                    }

                    child.SetAttribute("assignUploadText", m2.Groups[3].Value);
                    //file in upload file
                    String assignUploadAttach = m2.Groups[4].Value;
                    if (assignUploadAttach.Contains("href"))
                    {
                        MatchCollection mAssignUploadAttach = Regex.Matches(assignUploadAttach, roleChildChild, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                        Match mFileUpload = mAssignUploadAttach[0];
                        child.SetAttribute("assignUploadAttach", normalize(mFileUpload.Groups[2].Value));
                        child.SetAttribute("assignUploadAttachUrl", @"http://learn.tsinghua.edu.cn" + mFileUpload.Groups[1].Value);
                    }
                    else
                    {
                        child.SetAttribute("assignUploadAttach", "");
                        child.SetAttribute("assignUploadAttachUrl", "");
                    }
                }
                else
                {
                    child.SetAttribute("assignAttach", "");
                    child.SetAttribute("assignAttachUrl", "");
                    child.SetAttribute("assignUploadAttach", "");
                    child.SetAttribute("assignUploadAttachUrl", "");
                }
                #endregion

                #region EVAL
                // The view page uses the same id and rec_id pair as the detail page.
                String eval_url = @"http://learn.tsinghua.edu.cn/MultiLanguage/lesson/student/hom_wk_view.jsp?id=" + m.Groups[1].Value + "&course_id=" + courseId[count] + "&rec_id=" + m.Groups[2].Value;
                byte[] eval_returnDate = client.DownloadData(eval_url);
                String eval_resultPage = Encoding.UTF8.GetString(eval_returnDate);

                // Five groups in order: grading teacher, grading date, score, comment text and
                // comment attachment cell.
                String eval_role = "class=\"title\">批阅老师</td>\\s*?" +
                        ".*? class=\"tr_12\">(.*?)\\s*?</td>" +
                        ".*?class=\"title\">批阅日期</td>" +
                        ".*?class=\"tr_12\">(.*?)</td>" +
                        ".*?class=\"title\">得分</td>" +
                        ".*?class=\"tr_1\">(.*?)</td>" +
                        ".*?class=\"title\">评语</td>" +
                        ".*?class=\"tr_12\">(.*?)</td>" +
                        ".*?class=\"title\">评语附件</td>" +
                        ".*?class=\"tr_1\">(.*?)</td>";

                MatchCollection m1_eval = Regex.Matches(eval_resultPage, eval_role,
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);

                // Both branches set the same six Eval attributes, so every assignment element
                // carries them, with "" where no grading was found.
                if (m1_eval.Count > 0)
                {
                    Match m2_eval = m1_eval[0];
                    child.SetAttribute("EvalTeacher", normalize(m2_eval.Groups[1].Value));
                    child.SetAttribute("EvalDate", normalize(m2_eval.Groups[2].Value));
                    child.SetAttribute("EvalScore", normalize(m2_eval.Groups[3].Value));
                    // &nbsp; in the comment becomes a space, but the comment text does not go
                    // through normalize, so its line breaks are kept.
                    child.SetAttribute("EvalText", m2_eval.Groups[4].Value.Replace("&nbsp;", " "));

                    String evalFile = m2_eval.Groups[5].Value;
                    String evalFile_role = "href=\"(.*?)\">(.*)</a>";
                    if (evalFile.Contains("href"))
                    {
                        MatchCollection eval_FileName = Regex.Matches(evalFile, evalFile_role, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                        Match mEvalFile = eval_FileName[0];
                        child.SetAttribute("EvalFileName", normalize(mEvalFile.Groups[2].Value));
                        child.SetAttribute("EvalFileUrl", normalize(mEvalFile.Groups[1].Value));
                    }
                    else
                    {
                        child.SetAttribute("EvalFileName", "");
                        child.SetAttribute("EvalFileUrl", "");
                    }
                }
                else
                {
                    child.SetAttribute("EvalTeacher", "");
                    child.SetAttribute("EvalDate", "");
                    child.SetAttribute("EvalScore", "");
                    child.SetAttribute("EvalText", "");
                    child.SetAttribute("EvalFileName", "");
                    child.SetAttribute("EvalFileUrl", "");
                }
                courseAssign.AppendChild(child);
                
                #endregion
            }
            
            course.AppendChild(courseAssign);

            return 1;
        }
        #endregion

        /// <summary>
        /// Logs in, scrapes every course and builds xmlDoc; returns loginLearn's -1 when login
        /// fails, otherwise 1 after the whole tree is built. It must be called before
        /// UpdateLocalXml, which reads xmlDoc and the stored userName.
        /// </summary>
        public int LoadXML(string name, string pass)
        {
            if ((returnValue = loginLearn(name, pass)) != 1)
            {
                return returnValue;
            }

            userName = name;
            passWord = pass;
            // download url
            string webPageUrl = @"http://learn.tsinghua.edu.cn/MultiLanguage/lesson/student/MyCourse.jsp?language=cn";
            client = new WebClient();
            // The trailing ";" is appended to the cookie string copied from the login request.
            client.Headers.Add("Cookie", cookieHeader + ";");

            byte[] returnData = client.DownloadData(webPageUrl);

            string resultHtml = Encoding.UTF8.GetString(returnData);

            // course name list
            string role = @"(?<=target=""_blank"">\s+)\S*(?=\(\d+\)\(\d{4}-\d{4})";
            MatchCollection mc = Regex.Matches(resultHtml, role, RegexOptions.IgnoreCase);

            int count = 0;
            foreach (Match m in mc)
            {
                courseName[count++] = m.Value;
            }
            // The course count comes from the names; course ids are paired by position, so the
            // page must list course_id values in the same order as the names, with no unrelated
            // course_id before them.
            courseSum = count;
            // course id list
            role = @"(?<=course_id=)\d*";
            mc = Regex.Matches(resultHtml, role, RegexOptions.IgnoreCase);

            count = 0;
            foreach (Match m in mc)
            {
                courseId[count++] = m.Value;
            }

            // form the xml
            xmlDoc = new XmlDocument();
            xmlDoc.AppendChild(xmlDoc.CreateElement("category"));

            XmlElement xmlRoot = xmlDoc.DocumentElement;
            xmlRoot.RemoveAll();
            // cryptograpy
            xmlRoot.SetAttribute("username", Cryptography.Encrypt(name));
            xmlRoot.SetAttribute("password", Cryptography.Encrypt(pass));

            XmlElement learn = xmlDoc.CreateElement("learn");
            learn.SetAttribute("text", @"网络学堂");
            learn.SetAttribute("url", "http://learn.tsinghua.edu.cn/use_go.jsp");
            // cookieHeader is in _addedAttr, so a new session cookie never makes this node differ
            // from the stored one.
            learn.SetAttribute("cookieHeader", cookieHeader);

            // course list
            for (count = 0; count < courseSum; count++)
            {
                XmlElement course = xmlDoc.CreateElement("course");
                course.SetAttribute("text", normalize(courseName[count]));
                string url = @"http://learn.tsinghua.edu.cn/MultiLanguage/lesson/student/course_locate.jsp?course_id="
                    + courseId[count];
                course.SetAttribute("url", url);

                #region addCourseInfo
                // notice list
                if ((returnValue = addCourseNotice(course, count)) != 1)
                { return returnValue; }

                // doc list
                if ((returnValue = addCourseDoc(course, count)) != 1)
                { return returnValue; }

                // assign list
                if ((returnValue = addCourseAssign(course, count)) != 1)
                { return returnValue; }
                #endregion

                learn.AppendChild(course);
            }

            // learn is attached only after every course has been filled in, so a failure midway
            // leaves the root without it.
            xmlRoot.AppendChild(learn);

            return 1;
        }

        /// <summary>
        /// 返回值：1（下载完成）， 0（文件已存在）， -1（网络错误）
        /// </summary>
        /// <param name="url"></param>
        /// <param name="path"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public int download(String url, String path, String filename)
        {
            // The request is built only when the target file does not exist yet, so an existing
            // file is never overwritten.
            HttpWebRequest webRequest;//用于请求
            HttpWebResponse webResponse;
            byte[] btArray = new byte[1024];
            // Creates the folder tree if needed; nothing happens when it already exists.
            Directory.CreateDirectory(path);
            FileStream fs = null;
            // The path is joined with a backslash, not with Path.Combine.
            String filePath = path + "\\" + filename;
            try
            {
                if (!File.Exists(filePath))
                {
                    webRequest = (HttpWebRequest)WebRequest.Create(url);
                    webRequest.CookieContainer = cookieContainer;
                    // POST with no body; the shared cookieContainer carries the login session.
                    webRequest.Method = "POST";
                    webResponse = (HttpWebResponse)webRequest.GetResponse();
                    // Opened only after GetResponse has succeeded, so fs stays null when the
                    // request itself fails.
                    fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write);
                    Stream st = webResponse.GetResponseStream();
                    int contentSize = 0;
                    // Copies the response in 1 KB chunks until Read returns 0.
                    while ((contentSize = st.Read(btArray, 0, btArray.Length)) > 0)
                    {
                        fs.Write(btArray, 0, contentSize);
                    }
                    fs.Close();
                    st.Close();
                }
                else
                {
                    return 0;
                }
            }
            catch (WebException)
            {
                //不留下只下载了一部分的文件
                if (fs != null)
                {
                    fs.Close();
                    File.Delete(filePath);
                }
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Fetches a page with a GET through the shared cookieContainer and decodes it with
        /// Encoding.Default.
        /// </summary>
        private string GetWebPage(String uri)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);

            request.CookieContainer = cookieContainer;
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.Default);
            String result = reader.ReadToEnd();
            reader.Close();
            return result;
        }

        /// <summary>
        /// Reads the hidden inputs of the form at link, uploads the file as multipart data to the
        /// upload endpoint, then posts the hand-in form, with the same generated name in both
        /// requests. Returns false if the file name contains a space or if any step throws; true
        /// only when both posts complete.
        /// </summary>
        public bool ReplyHomeworkWithFile(String link, String text, String file)
        {
            FileInfo fi = new FileInfo(file);
            // The space check happens before any request is sent.
            if (fi.Name.Contains(" "))
                return false;
            try
            {
                // 获取页面信息
                String webPage = GetWebPage(link);

                // request
                String boundary = "---------------------------7d84e143e0330";
                StringBuilder sb = new StringBuilder(boundary);
                sb.Append("\r\n");

                StringBuilder parameters = new StringBuilder();

                String post_homewk_link = null;
                // 对输入进行网络编码
                {
                    // Captures each hidden input's Name and Value; ExplicitCapture keeps only the
                    // named groups, and the optional id clause allows the post_id and post_rec_id
                    // inputs.
                    String pattern = "<input type=\"hidden\" name=\"(?<Name>[^\"]*)\"( id=\"post_id\"" +
                    "| id=\"post_rec_id\")? value=(\"|')(?<Value>[^'\"]*)(\"|')>";

                    MatchCollection matchs = Regex.Matches(webPage, pattern, RegexOptions.IgnoreCase |
                                                      RegexOptions.ExplicitCapture | RegexOptions.Compiled);
                    foreach (Match match in matchs)
                    {
                        // post_homewk_link is skipped here because it is written later with the
                        // generated file name.
                        if (match.Groups["Name"].Value == "post_homewk_link")
                            continue;

                        // The newfilename value becomes the prefix of the generated upload name.
                        if (match.Groups["Name"].Value == "newfilename")
                            post_homewk_link = match.Groups["Value"].Value;

                        sb.Append("Content-Disposition: form-data; name=");
                        sb.Append("\"" + match.Groups["Name"].Value + "\"");
                        parameters.Append(HttpUtility.UrlEncode(match.Groups["Name"].Value, Encoding.GetEncoding("GB2312")));

                        sb.Append("\r\n\r\n");

                        sb.Append(match.Groups["Value"].Value);
                        parameters.Append("=" + HttpUtility.UrlEncode(match.Groups["Value"].Value, Encoding.GetEncoding("GB2312")));

                        sb.Append("\r\n" + boundary + "\r\n");
                        parameters.Append("&");
                    }
                }

                // 随机名称符
                Random random = new Random();
                sb.Append("Content-Disposition: form-data; name=\"filename\"\r\n\r\n");
                // Name = prefix + Math.Round(10000 * r1) + "0" + Math.Round(10000 * r2) + "_" +
                // file name; with prefix "p", r1 = 0.5 and r2 = 0.25 this gives
                // "p500002500_a.doc". A missing newfilename input leaves the prefix null, which
                // concatenates as empty.
                post_homewk_link = post_homewk_link + Math.Round(10000 * random.NextDouble()) + "0" + Math.Round(10000 * random.NextDouble()) + "_" + fi.Name;

                // The same generated name goes into both the filename and post_homewk_link fields
                // of both bodies, which ties the uploaded file to the hand-in form.
                sb.Append(post_homewk_link);
                sb.Append("\r\n" + boundary + "\r\n");
                parameters.Append("filename=" + HttpUtility.UrlEncode(post_homewk_link, Encoding.GetEncoding("GB2312")) + "&");

                sb.Append("Content-Disposition: form-data; name=\"post_homewk_link\"\r\n\r\n");
                sb.Append(post_homewk_link);
                sb.Append("\r\n" + boundary + "\r\n");
                parameters.Append("post_homewk_link=" + HttpUtility.UrlEncode(post_homewk_link, Encoding.GetEncoding("GB2312")) + "&");

                sb.Append("Content-Disposition: form-data; name=\"post_rec_homewk_detail\"\r\n\r\n");
                sb.Append(text);
                sb.Append("\r\n" + boundary + "\r\n");
                parameters.Append("post_rec_homewk_detail=");
                parameters.Append(HttpUtility.UrlEncode(text, Encoding.GetEncoding("GB2312")));

                // 注意这里有个三合一
                parameters.Append("&Submit=%cc%e1%bd%bb&tj=%c8%b7%b6%a8");

                sb.Append("Content-Disposition: form-data; name=\"upfile\"; filename=\"");
                // The part header carries the full local path as the file name.
                sb.Append(fi.FullName);
                sb.Append("\"\r\nContent-Type: application/octet-stream\r\n\r\n");

                // The header and footer text is encoded as GB2312, while the file bytes are sent
                // raw between them.
                byte[] byteHeader = Encoding.GetEncoding("GB2312").GetBytes(sb.ToString());
                byte[] byteData = File.ReadAllBytes(fi.FullName);
                String footer = "\r\n" + boundary + "\r\n" +
                    "Content-Disposition: form-data; name=\"Submit\"\r\n\r\n提交\r\n" +
                    boundary + "--";
                byte[] byteFooter = Encoding.GetEncoding("GB2312").GetBytes(footer);

                // 传送文件
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(@"http://learn.tsinghua.edu.cn/uploadFile/uploadFile.jsp");
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "multipart/form-data; boundary=" + boundary.Substring(2);
                // ContentLength is the sum of the three arrays written below, in the same order.
                httpWebRequest.ContentLength = byteHeader.Length + byteData.Length + byteFooter.Length;
                httpWebRequest.CookieContainer = cookieContainer;

                Stream webStream = httpWebRequest.GetRequestStream();
                webStream.Write(byteHeader, 0, byteHeader.Length);
                webStream.Write(byteData, 0, byteData.Length);
                webStream.Write(byteFooter, 0, byteFooter.Length);
                webStream.Close();

                // The upload reply is read and discarded; only an exception counts as failure.
                StreamReader sr = new StreamReader(httpWebRequest.GetResponse().GetResponseStream());
                sr.ReadToEnd();
                sr.Close();

                // 提交回复
                byte[] byteReply = System.Text.Encoding.UTF8.GetBytes(parameters.ToString());

                httpWebRequest = (HttpWebRequest)WebRequest.Create(@"http://learn.tsinghua.edu.cn/lesson/student/hom_wk_handin.jsp");
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.ContentLength = byteReply.Length;
                httpWebRequest.CookieContainer = cookieContainer;

                webStream = httpWebRequest.GetRequestStream();
                webStream.Write(byteReply, 0, byteReply.Length);
                webStream.Close();

                sr = new StreamReader(httpWebRequest.GetResponse().GetResponseStream());
                sr.ReadToEnd();
                sr.Close();
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends a single URL-encoded hand-in post that carries every hidden input from the form
        /// page plus the reply text, with empty filename and upfile fields. Returns false on any
        /// exception.
        /// </summary>
        public bool ReplyHomeworkWithoutFile(String link, String text)
        {
            try
            {
                // 获取页面信息
                String webPage = GetWebPage(link);

                // request
                StringBuilder parameters = new StringBuilder();

                // 对输入进行网络编码
                {
                    String pattern = "<input type=\"hidden\" name=\"(?<Name>[^\"]*)\"( id=\"post_id\"" +
                    "| id=\"post_rec_id\")? value=(\"|')(?<Value>[^'\"]*)(\"|')>";

                    MatchCollection matchs = Regex.Matches(webPage, pattern, RegexOptions.IgnoreCase |
                                                      RegexOptions.ExplicitCapture | RegexOptions.Compiled);
                    foreach (Match match in matchs)
                    {
                        // Input names are appended without encoding; only the values go through
                        // GB2312 UrlEncode.
                        parameters.Append(match.Groups["Name"].Value);
                        parameters.Append("=");
                        parameters.Append(HttpUtility.UrlEncode(match.Groups["Value"].Value, Encoding.GetEncoding("GB2312")));

                        parameters.Append("&");
                    }
                }

                //I couldnt find the use of filename
                parameters.Append("filename=&");
                //the displayed "评语＊ &nbsp;"
                parameters.Append("post_rec_homewk_detail=");
                parameters.Append(HttpUtility.UrlEncode(text, Encoding.GetEncoding("GB2312")));

                parameters.Append("&upfile=");
                byte[] byteReply = System.Text.Encoding.UTF8.GetBytes(parameters.ToString());

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(@"http://learn.tsinghua.edu.cn/lesson/student/hom_wk_handin.jsp");
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.ContentLength = byteReply.Length;
                httpWebRequest.CookieContainer = cookieContainer;

                Stream webStream = httpWebRequest.GetRequestStream();
                webStream.Write(byteReply, 0, byteReply.Length);
                webStream.Close();

                StreamReader sr = new StreamReader(httpWebRequest.GetResponse().GetResponseStream());
                sr.ReadToEnd();
                sr.Close();
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null until UpdateLocalXml has run.
        /// </summary>
        public XmlElement GetRoot()
        {
            return _xmlRoot;
        }

        /// <summary>
        /// Sets the attribute on _xmlRoot and its whole subtree, then saves at once; it needs
        /// UpdateLocalXml to have set _xmlRoot and _localXmlName.
        /// </summary>
        public void SetAttributeForAll(string key, string value)
        {
            SetAttributeForTree(_xmlRoot, key, value);
            SaveXml();
        }

        /// <summary>
        /// Sets the attribute on one node only and writes the whole local file right away.
        /// </summary>
        public void SetAttributeForNode(XmlElement node, string key, string value)
        {
            node.SetAttribute(key, value);
            SaveXml();
        }

        /// <summary>
        /// Same as SetAttributeForAll but rooted at the given node; it saves the whole local
        /// document, so node must belong to _localXmlDoc for the change to persist.
        /// </summary>
        public void SetAttributeForSub(XmlElement node, string key, string value)
        {
            SetAttributeForTree(node, key, value);
            SaveXml();
        }

        /// <summary>
        /// Merges the scraped xmlDoc into the local document and saves it; LoadXML must have run so
        /// that xmlDoc and userName are set. Nodes matched by IsSameNode keep their local-only
        /// attributes, new ones are imported, and local nodes with no match are deleted.
        /// </summary>
        public void UpdateLocalXml()
        {
            //one time operation per time
            if (!isLoadedLocalXml)
            {
                LoadLocalXmlDoc();
                AddExceptionAttr(_addedAttr);
                isLoadedLocalXml = true;
            }

            // Both trees are expected to have a "category" root; index 0 takes the first one in
            // each document.
            XmlElement nodeLocal = (XmlElement)_localXmlDoc.GetElementsByTagName("category")[0];
            XmlElement nodeCloud = (XmlElement)xmlDoc.GetElementsByTagName("category")[0];

            //Merge Node attributes
            nodeLocal.Attributes.RemoveAll();
            foreach (XmlAttribute attr in nodeCloud.Attributes)
            {
                nodeLocal.SetAttribute(attr.Name, attr.Value);
            }

            // CompareTwoTree leaves IsChecked on every kept node; RemoveAttribute then strips
            // those markers so the next merge starts unmarked.
            CompareTwoTree(nodeLocal, nodeCloud);
            RemoveAttribute(nodeLocal);

            // Adds the default flags only where they are missing, so values set by the user on
            // matched nodes survive.
            AddNewAttribute(nodeLocal);

            //merge xmlDoc into _localXmlDoc
            _xmlRoot = (XmlElement)nodeLocal.ChildNodes[0];
            _localXmlDoc.Save(_localXmlName);
        }

        /// <summary>
        /// Collects every descendant element that has no child nodes. An empty category such as a
        /// CourseNotice with no notices counts as a leaf itself, not just the notice elements.
        /// </summary>
        public List<XmlElement> GetLeafNodes(XmlElement nodes)
        {
            List<XmlElement> leaf = new List<XmlElement>();
            if (nodes.HasChildNodes)
            {
                foreach (XmlElement node in nodes)
                {
                    leaf.AddRange(GetLeafNodes(node));
                }
            }
            else
            {
                leaf.Add(nodes);
            }
            return leaf;
        }

        public bool IsDownloaded(XmlElement leaf)
        {
            // Throws for notices or any node that is neither an assignment nor a document, through
            // GetNodeDownLoadFilePath.
            String filePath = GetNodeDownLoadFilePath(leaf);
            return File.Exists(filePath);
        }

        /// <summary>
        /// Downloads an assignment's attachment or a document's file to the path from
        /// GetNodeDownLoadFilePath. Returns true only when download returns 1; an existing file (0)
        /// and a network error (-1) both give false, and other node kinds throw.
        /// </summary>
        public bool DownloadNode(XmlElement leaf)
        {
            String filePath = GetNodeDownLoadFilePath(leaf);
            string filename = Path.GetFileName(filePath);
            string directory = Path.GetDirectoryName(filePath);
            if (leaf.Name.Equals("assignment"))
            {
                //only assignment with attachment need to be downloaded
                if (download(leaf.GetAttribute("assignAttachUrl"), directory, filename) > 0)
                {
                    return true;
                }
            }
            else if (leaf.Name.Equals("document"))
            {
                if (download(leaf.GetAttribute("url"), directory, filename) > 0)
                {
                    return true;
                }
            }
            else
            {
                throw new InvalidEnumArgumentException();
            }

            return false;
        }

        /// <summary>
        /// Builds current working folder / course text / category folder from the node's parent
        /// (the category) and grandparent (the course). Example: a document under course "X" maps
        /// to ./X/ plus the documents folder label. Notices and any other category throw.
        /// </summary>
        public string GetNodeDownLoadDir(XmlElement node)
        {
            String rootDirectory = Path.GetFullPath(".");
            String category = node.ParentNode.Name;
            String course = ((XmlElement)node.ParentNode.ParentNode).GetAttribute("text");
            rootDirectory = Path.Combine(rootDirectory, course);

            if (category.Equals("CourseNotice"))
            {
                throw new InvalidEnumArgumentException();
            }
            else if (category.Equals("CourseDocuments"))
            {
                rootDirectory = Path.Combine(rootDirectory, @"课程文件");
            }
            else if (category.Equals("CourseAssignments"))
            {
                rootDirectory = Path.Combine(rootDirectory, @"课程作业");
            }
            else
            {
                throw new InvalidEnumArgumentException();
            }
            return rootDirectory;
        }

        /// <summary>
        /// Appends the file name to GetNodeDownLoadDir: assignAttach for assignments, and for
        /// documents "text", which holds the getfilelink value set in addCourseDoc.
        /// </summary>
        public string GetNodeDownLoadFilePath(XmlElement node)
        {
            String rootDirectory = GetNodeDownLoadDir(node);
            String filePath = "";
            if (node.Name.Equals("assignment"))
            {
                filePath = Path.Combine(rootDirectory, node.GetAttribute("assignAttach"));
            }
            else if (node.Name.Equals("document"))
            {
                filePath = Path.Combine(rootDirectory, node.GetAttribute("text"));
            }
            else
            {
                throw new InvalidEnumArgumentException();
            }
            return filePath;
        }

        /// <summary>
        /// Uses _localXmlName, which exists only after LoadLocalXmlDoc has run inside the first
        /// UpdateLocalXml.
        /// </summary>
        public void SaveXml()
        {
            _localXmlDoc.Save(_localXmlName);
        }

        /// <summary>
        /// Drops both documents but leaves isLoadedLocalXml unchanged, so a later UpdateLocalXml
        /// does not reload the local file.
        /// </summary>
        public void Clean()
        {
            xmlDoc = null;
            _localXmlDoc = null;
        }

        /// <summary>
        /// Adds each name once, so repeated calls leave no duplicates. IsSameNode ignores these
        /// attributes, so local flags and fields such as dueDate, color and cookieHeader never make
        /// two nodes unequal.
        /// </summary>
        private void AddExceptionAttr(List<string> _addedAttr)
        {
            if (!_addedAttr.Contains("IsRead"))
            {
                _addedAttr.Add("IsRead");
            }
            if (!_addedAttr.Contains("cookieHeader"))
            {
                _addedAttr.Add("cookieHeader");
            }
            if (!_addedAttr.Contains("IsNoticable"))
            {
                _addedAttr.Add("IsNoticable");
            }
            if (!_addedAttr.Contains("IsChecked"))
            {
                _addedAttr.Add("IsChecked");
            }
            if (!_addedAttr.Contains("IsSynchronizable"))
            {
                _addedAttr.Add("IsSynchronizable");
            }
            if (!_addedAttr.Contains("offFilePath"))
            {
                _addedAttr.Add("offFilePath");
            }
            if (!_addedAttr.Contains("offlineDescription"))
            {
                _addedAttr.Add("offlineDescription");
            }
            if (!_addedAttr.Contains("dueDate"))
            {
                _addedAttr.Add("dueDate");
            }
            if (!_addedAttr.Contains("color"))
            {
                _addedAttr.Add("color");
            }
        }

        /// <summary>
        /// Removes the IsChecked markers from the whole local tree after the merge has used them.
        /// </summary>
        private void RemoveAttribute(XmlElement orgLearnNode)
        {
            RemoveAttrForAll(orgLearnNode, "IsChecked");
        }

        /// <summary>
        /// Walks the element and every descendant, removing the attribute wherever it is present.
        /// </summary>
        private void RemoveAttrForAll(XmlElement node, String attr)
        {
            if (node.HasAttribute(attr))
            {
                node.RemoveAttribute(attr);
            }
            foreach (XmlElement child in node.ChildNodes)
            {
                RemoveAttrForAll(child, attr);
            }
        }

        /// <summary>
        /// Gives every node that lacks them IsSynchronizable="true", IsNoticable="true" and
        /// IsRead="false"; existing values are not touched.
        /// </summary>
        private void AddNewAttribute(XmlElement orgLearnNode)
        {
            addAttrForAll(orgLearnNode, "IsSynchronizable", "true");
            addAttrForAll(orgLearnNode, "IsNoticable", "true");
            addAttrForAll(orgLearnNode, "IsRead", "false");
        }

        /// <summary>
        /// Recursive; sets the value only where the attribute is absent, then descends into every
        /// child.
        /// </summary>
        private void addAttrForAll(XmlElement xmlNode, String attr, String value)
        {
            if (!xmlNode.HasAttribute(attr))
            {
                xmlNode.SetAttribute(attr, value);
            }
            foreach (XmlElement child in xmlNode.ChildNodes)
            {
                addAttrForAll(child, attr, value);
            }
        }

        /// <summary>
        /// Sets key on the node and all its descendants, adding to modifiedElement each node whose
        /// old value differed. A missing attribute reads as "", so setting "" on a node that lacks
        /// it is not recorded, while any other value is.
        /// </summary>
        public void SetAttributeForTreeAndReturn(XmlElement node, String key, String value, IList<XmlElement> modifiedElement)
        {
            if (!node.GetAttribute(key).Equals(value))
            {
                modifiedElement.Add(node);
            }
            node.SetAttribute(key, value);
            foreach (XmlElement child in node.ChildNodes)
            {
                SetAttributeForTreeAndReturn(child, key, value, modifiedElement);
            }
        }

        public void SetAttributeForTree(XmlElement node, String key, String value)
        {
            node.SetAttribute(key, value);
            foreach (XmlElement child in node.ChildNodes)
            {
                SetAttributeForTree(child, key, value);
            }
        }

        /// <summary>
        /// Names the file after the encrypted user name, with '/' replaced by '_' so it cannot act
        /// as a path separator. If Load throws for any reason, including a malformed file, the file
        /// is overwritten with an empty "category" document and loaded again.
        /// </summary>
        private bool LoadLocalXmlDoc()
        {
            bool result = false;
            _localXmlName = Cryptography.Encrypt(userName).Replace('/', '_') + ".xml";
            try
            {
                _localXmlDoc.Load(_localXmlName);
            }
            catch (Exception)
            {
                XmlTextWriter writer = new XmlTextWriter(_localXmlName, System.Text.Encoding.UTF8);
                writer.WriteStartDocument();
                writer.WriteStartElement(@"category");
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Close();
                _localXmlDoc.Load(_localXmlName);
            }
            return result;
        }

        /// <summary>
        /// Marks matched and imported nodes through CmpSubTree, then deletes from the local
        /// document every element still lacking IsChecked.
        /// </summary>
        private void CompareTwoTree(XmlElement orgRootNode, XmlElement newRootNode)
        {
            CmpSubTree(orgRootNode, newRootNode);
            RemoveUncheckedNodes((XmlElement)_localXmlDoc.GetElementsByTagName("category")[0]);
        }

        /// <summary>
        /// Marks orgNode as checked, then looks for each scraped child among orgNode's children
        /// using IsSameNode. A matched child becomes the insert anchor and is compared recursively;
        /// an unmatched one is deep-imported and placed after the last anchor, or before the first
        /// existing child when no anchor exists yet. A node whose attributes changed therefore
        /// finds no match, so it is added as new and the old copy is removed later together with
        /// its local flags.
        /// </summary>
        private void CmpSubTree(XmlElement orgNode, XmlElement newNode)
        {
            orgNode.SetAttribute("IsChecked", "true");

            if (!IsSameNode(orgNode, newNode))
            {
                Console.WriteLine("Node Changed: {0}", newNode.GetAttribute("text"));
            }

            // clone the child list
            XmlNodeList orgChildList = orgNode.ChildNodes;
            XmlNodeList childNodeList = newNode.ChildNodes;
            XmlNode lastNode = null;

            foreach (XmlElement node in childNodeList)
            {

                XmlElement child = GetNodeFromList(node, orgChildList);
                //ADD new child
                if (child == null)
                {
                    XmlNode newOrgNode = orgNode.OwnerDocument.ImportNode(node, true);
                    if (lastNode == null)
                    {
                        // With no existing children, orgChildList[0] is null, and InsertBefore
                        // with a null reference appends the node.
                        AddNodeAfter(orgNode, newOrgNode, orgChildList[0], false);
                        lastNode = orgNode.ChildNodes[0];
                    }
                    else
                    {
                        AddNodeAfter(orgNode, newOrgNode, lastNode, true);
                        lastNode = newOrgNode;
                    }

                    // Imported subtrees are marked in full so RemoveUncheckedNodes keeps them.
                    addAttrForAll((XmlElement)newOrgNode, "IsChecked", "true");

                    continue;
                }

                // handle child nodes recursively
                lastNode = child;
                CmpSubTree(child, node);

            }

        }

        /// <summary>
        /// after chooses InsertAfter over InsertBefore relative to xmlNode; the added node's text
        /// is logged to the console.
        /// </summary>
        private void AddNodeAfter(XmlNode orgNode, XmlNode newOrgNode, XmlNode xmlNode, bool after)
        {
            if (after)
                orgNode.InsertAfter(newOrgNode, xmlNode);
            else
                orgNode.InsertBefore(newOrgNode, xmlNode);
            Console.WriteLine("Node added: {0}", ((XmlElement)newOrgNode).GetAttribute("text"));
        }

        private void RemoveNode(XmlElement orgNode, XmlElement e)
        {
            orgNode.RemoveChild(e);
            Console.WriteLine("Node removed: {0}", e.GetAttribute("text"));
        }

        /// <summary>
        /// Works on a copied list because removing children from the live ChildNodes while
        /// enumerating it would disturb the enumeration. An unmarked node is removed with its whole
        /// subtree; marked nodes are searched recursively.
        /// </summary>
        private void RemoveUncheckedNodes(XmlElement orgNode)
        {
            foreach (XmlElement node in orgNode.ChildNodes.Cast<XmlElement>().ToList())
            {
                if (!node.HasAttribute("IsChecked"))
                {
                    RemoveNode(orgNode, node);
                }
                else
                {
                    RemoveUncheckedNodes(node);
                }
            }
        }

        /// <summary>
        /// True when every attribute of newNode not listed in _addedAttr has the same value on
        /// orgNode; missing attributes read as "". Attributes present only on orgNode are ignored.
        /// Example: local text="A" color="black" IsRead="true" versus scraped text="A" color="red"
        /// counts as the same, since color is excluded.
        /// </summary>
        private bool IsSameNode(XmlElement orgNode, XmlElement newNode)
        {
            bool same = true;
            int nodeCount = newNode.Attributes.Count;
            for (int i = 0; i < nodeCount; i++)
            {
                if (!_addedAttr.Contains(newNode.Attributes[i].Name))
                {
                    //find out changes, which not includes couse becomes discarded or new added
                    if (newNode.HasAttribute(newNode.Attributes[i].Name))
                    {
                        if (newNode.GetAttribute(newNode.Attributes[i].Name) != orgNode.GetAttribute(newNode.Attributes[i].Name))
                        {
                            same = false;
                        }
                    }
                    else
                    {
                        same = false;
                    }
                }
            }
            return same;
        }

        /// <summary>
        /// For each scraped course, a matching local course gives only the items whose text is new
        /// in each category; a course with no match gives all its items. The results are appended
        /// to the three new-item lists.
        /// </summary>
        private void GetNewStuffList(XmlElement orgLearnNode, XmlElement newLearnNode)
        {
            XmlNodeList orgChildList = orgLearnNode.GetElementsByTagName("course");
            XmlNodeList childNodeList = newLearnNode.GetElementsByTagName("course");

            //新的归纳总结中，会发现IsSameNode实际上可以检查出是否有新作业的，所以说这里就不用再求新增内容了
            foreach (XmlElement nc in childNodeList)
            {
                XmlElement oc = GetNodeFromList(nc, orgChildList);
                if (oc != null)
                {
                    newNoticeList.AddRange(GetNewItemList(nc, oc, "CourseNotice"));
                    newDocumentList.AddRange(GetNewItemList(nc, oc, "CourseDocuments"));
                    newHomeworkList.AddRange(GetNewItemList(nc, oc, "CourseAssignments"));
                }
                else
                {
                    newNoticeList.AddRange(GetNewItemList(nc, "CourseNotice"));
                    newDocumentList.AddRange(GetNewItemList(nc, "CourseDocuments"));
                    newHomeworkList.AddRange(GetNewItemList(nc, "CourseAssignments"));
                }
            }
        }

        /// <summary>
        /// Returns every child of the first category element named item. A missing category or text
        /// attribute throws, is caught and logged, and the items gathered so far are returned.
        /// </summary>
        private List<XmlElement> GetNewItemList(XmlElement nc, string item)
        {
            List<XmlElement> newItem = new List<XmlElement>();
            try
            {
                XmlNodeList ncNoticeList = ((XmlElement)nc.GetElementsByTagName(item)[0]).ChildNodes;
                foreach (XmlElement ncNotice in ncNoticeList)
                {
                    Console.WriteLine("[New " + item + "]: {0}", ncNotice.Attributes["text"].Value);
                    newItem.Add(ncNotice);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Sth is missing!");
            }
            return newItem;
        }

        /// <summary>
        /// Returns the scraped items whose "text" equals no item text in the matching old category;
        /// only the text is compared. Exceptions from a missing category or text attribute are
        /// caught and logged, and the items gathered so far are returned.
        /// </summary>
        private List<XmlElement> GetNewItemList(XmlElement nc, XmlElement oc, string item)
        {
            List<XmlElement> newItem = new List<XmlElement>();
            try
            {
                XmlNodeList ocNoticeList = ((XmlElement)oc.GetElementsByTagName(item)[0]).ChildNodes;
                XmlNodeList ncNoticeList = ((XmlElement)nc.GetElementsByTagName(item)[0]).ChildNodes;
                foreach (XmlElement ncNotice in ncNoticeList)
                {
                    bool same = false;
                    foreach (XmlElement ocNotice in ocNoticeList)
                    {
                        if (ocNotice.Attributes["text"].Value == ncNotice.Attributes["text"].Value)
                        {
                            same = true;
                        }
                    }
                    if (!same)
                    {
                        Console.WriteLine("[New " + item + "]: {0}", ncNotice.Attributes["text"].Value);
                        newItem.Add(ncNotice);
                    }
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Sth is missing!");
            }

            return newItem;
        }

        /// <summary>
        /// Returns the first element in the list that IsSameNode accepts, or null; several scraped
        /// nodes with identical compared attributes all map to that same first element.
        /// </summary>
        private XmlElement GetNodeFromList(XmlElement node, XmlNodeList nodeList)
        {
            foreach (XmlElement child in nodeList)
            {
                if (IsSameNode(child, node))
                {
                    return child;
                }
            }
            return null;
        }
    }
}
