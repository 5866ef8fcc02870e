/*
 * Checks downloading a whole course into folders under the working directory, saving single files
 * by URL, and opening local files.
 */
using System.IO;
using System.Linq;
using Aurelia.Interface;
using Aurelia.Interface.Bloodsuger;
using Xunit;

namespace SystemCore.Tests
{
    public class DownloadTests : LearnTest
    {
        [Fact]
        public void DownloadingACourseFetchesItsDocumentsAndAttachmentsOnce()
        {
            Login("2026010001", "secret1");
            TBSNode lecture = Find("软件工程", "课程文件", "第一讲 概论");
            // Nothing is on disk yet, so opening the local copy fails.
            Assert.False(Bloodsuger.ClExternOpenLocalFile(lecture, null, null).Result);

            BooleanArgs<BSUpdateInfo> download = Bloodsuger.ClDownloadCourse(Find("软件工程"), null, null);
            Assert.True(download.Result);
            // Modified lists the three documents and the one assignment that has an attachment;
            // the assignment without one is absent.
            Assert.Equal(new[] { "第一讲 概论", "第二讲 需求", "阅读材料", "需求分析" }, download.Value.Modified.Select(n => n.Header));
            // Files are saved as course, folder and file name, relative to the working directory.
            Assert.Equal("Lecture one: overview.\n", File.ReadAllText(Path.Combine("软件工程", "课程文件", "lecture1.txt")));
            Assert.Equal("Further reading.\n", File.ReadAllText(Path.Combine("软件工程", "课程文件", "reading.txt")));
            Assert.Equal("Requirements template.\n", File.ReadAllText(Path.Combine("软件工程", "课程作业", "template.txt")));

            download = Bloodsuger.ClDownloadCourse(Find("软件工程"), null, null);
            Assert.True(download.Result);
            // A second download fetches nothing new, so Modified is empty.
            Assert.Empty(download.Value.Modified);
            Assert.True(Bloodsuger.ClExternOpenLocalFile(lecture, null, null).Result);
        }

        [Fact]
        public void SaveAsFileOnceThenItExistsAndAnUnknownUrlFails()
        {
            Login("2026010001", "secret1");
            // The URL comes from the item's detail and carries its file id, which a later line
            // swaps for an unknown one.
            string url = Bloodsuger.ClGetCourseNodeDetail(Find("数据结构", "课程文件", "线性表"), null, null).Value.CWFileUrl;
            string path = Path.GetFullPath("saved") + "\\lists.txt";
            Assert.Equal("下载成功", Bloodsuger.ClSaveAsFile(url, path, null, null).Value);
            Assert.Equal("Lists.\n", File.ReadAllText(Path.Combine("saved", "lists.txt")));
            // Saving to an existing path returns a different message instead of overwriting the
            // file.
            Assert.Equal("文件已存在", Bloodsuger.ClSaveAsFile(url, path, null, null).Value);
            BooleanArgs<string> missing = Bloodsuger.ClSaveAsFile(url.Replace("file_id=24", "file_id=99"), Path.GetFullPath("saved") + "\\none.txt", null, null);
            Assert.False(missing.Result);
            Assert.Equal("下载出错", missing.Value);
            // the connection is reset partway through this file: no part of it is kept
            string comment = Bloodsuger.ClGetCourseNodeDetail(Find("软件工程", "课程作业", "需求分析"), null, null).Value.HMEvalFileUrl;
            Assert.Equal("下载出错", Bloodsuger.ClSaveAsFile(comment, Path.GetFullPath("saved") + "\\comment.txt", null, null).Value);
            // The second try gives the error again, not the already-exists text, which shows that
            // nothing was left on disk.
            Assert.Equal("下载出错", Bloodsuger.ClSaveAsFile(comment, Path.GetFullPath("saved") + "\\comment.txt", null, null).Value);

            Assert.True(Bloodsuger.ClExternOpenNormalFile(Path.Combine("saved", "lists.txt"), null, null).Result);
            // A path that does not exist fails to open.
            Assert.False(Bloodsuger.ClExternOpenNormalFile("missing.txt", null, null).Result);
        }
    }
}
