/*
 * Checks handing in homework through ClUploadFile and reading it back in the assignment detail
 * after a new login. It also covers another user, and uploads with no file, a missing file, or a
 * file name with a space.
 */
using System.IO;
using Aurelia.Interface;
using Aurelia.Interface.Bloodsuger;
using Xunit;

namespace SystemCore.Tests
{
    public class UploadTests : LearnTest
    {
        /// <summary>
        /// Reads a node's detail by header path; it takes Value without checking Result.
        /// </summary>
        private BSDetailObject Detail(params string[] headers)
        {
            return Bloodsuger.ClGetCourseNodeDetail(Find(headers), null, null).Value;
        }

        [Fact]
        public void HomeworkHandedInWithAFileShowsForThatUserAlone()
        {
            File.WriteAllText("design.txt", "my design\n");
            Login("2026010001", "secret1");
            BooleanArgs<BSUploadInfo> upload = Bloodsuger.ClUploadFile(Find("软件工程", "课程作业", "设计文档"), Path.GetFullPath("design.txt"), "设计见附件", null, null);
            Assert.True(upload.Result);
            Assert.True(upload.Value.FileUploaded);
            Assert.Equal("Upload success!", upload.Value.Message);

            // A new login shows that the upload was kept, not just reported as done.
            Login("2026010001", "secret1");
            BSDetailObject homework = Detail("软件工程", "课程作业", "设计文档");
            Assert.True(homework.HMIsUploaded);
            Assert.Equal("设计见附件", homework.HMUploadText);
            Assert.Equal("design.txt", homework.HMUploadFileName);
            // 10B is the size of "my design\n": nine characters plus the newline.
            Assert.Equal("10B", homework.HMUploadFileSize);
            // the assignment changed, so it came back as a new item, with the defaults of one
            Assert.True(Find("软件工程", "课程作业", "设计文档").Synchronizable);

            // Another user sees the same assignment as not handed in.
            Login("2026010003", "secret3");
            homework = Detail("软件工程", "课程作业", "设计文档");
            Assert.False(homework.HMIsUploaded);
            Assert.Equal("", homework.HMUploadFileName);
        }

        [Fact]
        public void HomeworkWithTextOnlyOrAMissingOrBadlyNamedFile()
        {
            File.WriteAllText("my list.txt", "struct node;\n");
            Login("2026010001", "secret1");
            TBSNode node = Find("数据结构", "课程作业", "链表实现");
            // A null path uploads the text alone and still counts as a success.
            BooleanArgs<BSUploadInfo> upload = Bloodsuger.ClUploadFile(node, null, "只交文字", null, null);
            Assert.True(upload.Result);
            Assert.Equal("No file to upload!", upload.Value.Message);

            upload = Bloodsuger.ClUploadFile(node, Path.GetFullPath("missing.txt"), "", null, null);
            Assert.False(upload.Result);
            Assert.Equal("File not found!", upload.Value.Message);
            // A file name with a space is refused.
            upload = Bloodsuger.ClUploadFile(node, Path.GetFullPath("my list.txt"), "", null, null);
            Assert.False(upload.Result);
            Assert.Equal("Upload failed!", upload.Value.Message);

            Login("2026010001", "secret1");
            // The text from the first upload survives the two failed attempts, which sent an empty
            // text.
            Assert.Equal("只交文字", Detail("数据结构", "课程作业", "链表实现").HMUploadText);
        }
    }
}
