/*
 * Logs in to the course site through LearnTest and checks the course tree, item details, read
 * marking up through parents, flags kept between logins, and logout. Nodes are found by walking
 * header paths through the NewBorn pairs of the login result.
 */
using Aurelia.Interface;
using Aurelia.Interface.Bloodsuger;
using Xunit;

namespace SystemCore.Tests
{
    public class CourseTreeTests : LearnTest
    {
        [Fact]
        public void LoginLoadsTheCourseTreeAndAWrongPasswordFails()
        {
            // A wrong password gives Result false. The next Login creates a new instance anyway.
            Assert.False(Login("2026010001", "wrong"));

            Assert.True(Login("2026010001", "secret1"));
            // The parent in the first NewBorn pair is the root, which is also where Find and
            // Children start.
            TBSNode root = Info.BSUpdateInfo.NewBorn[0].second;
            Assert.Equal(BSNodeType.BLOODSUGER, root.Type);
            // The root's summary is the site name, while a course's summary is its own header.
            Assert.Equal("网络学堂", Bloodsuger.DcGetCourseSummary(root));
            // Children keep NewBorn order, so these arrays also fix the order in which the tree is
            // built.
            Assert.Equal(new[] { "软件工程", "数据结构" }, Children(root));
            Assert.Equal(BSNodeType.COURSE, Find("软件工程").Type);
            Assert.Equal(new[] { "课程公告", "课程文件", "课程作业" }, Children(Find("数据结构")));
            Assert.Equal(new[] { "期中考试安排", "第一次课" }, Children(Find("软件工程", "课程公告")));
            Assert.Equal(new[] { "第一讲 概论", "第二讲 需求", "阅读材料" }, Children(Find("软件工程", "课程文件")));
            Assert.Equal(new[] { "需求分析", "设计文档" }, Children(Find("软件工程", "课程作业")));
            Assert.Equal(new[] { "链表实现" }, Children(Find("数据结构", "课程作业")));
            // RedCross differs between sibling notices, so it is set per item, not per folder.
            Assert.True(Find("软件工程", "课程公告", "期中考试安排").RedCross);
            Assert.False(Find("软件工程", "课程公告", "第一次课").RedCross);

            // this user's encrypted name holds a '/'
            Assert.True(Login("2026010003", "secret3"));
            Assert.Equal(new[] { "软件工程", "数据结构" }, Children(Info.BSUpdateInfo.NewBorn[0].second));
            // form-reserved characters in the password
            Assert.True(Login("2026010004", "a+b&c=d"));
        }

        [Fact]
        public void DetailsOfANoticeAnAssignmentAndADocument()
        {
            Login("2026010001", "secret1");
            // The worker and event arguments are null because the task runs directly on the test
            // thread.
            BSDetailObject notice = Bloodsuger.ClGetCourseNodeDetail(Find("软件工程", "课程公告", "期中考试安排"), null, null).Value;
            Assert.Equal(BSObjectType.NOTICE, notice.Type);
            Assert.Equal("期中考试安排", notice.NoticeHeader);
            Assert.Equal("期中考试在第九周进行。", notice.NoticeText);
            Assert.Equal("王老师", notice.NoticeAuthor);
            Assert.Equal("2026-10-20", notice.NoticeTime);

            BSDetailObject homework = Bloodsuger.ClGetCourseNodeDetail(Find("软件工程", "课程作业", "需求分析"), null, null).Value;
            Assert.Equal(BSObjectType.HOMEWORK, homework.Type);
            Assert.Equal("2026-09-10", homework.HMStartDate);
            Assert.Equal("2026-10-01", homework.HMDueDate);
            // This assignment has a score and a comment file but cannot be uploaded to; the bare
            // one below can be, and has neither an attachment nor a comment file.
            Assert.False(homework.HMIsUploadable);
            Assert.False(homework.HMIsUploaded);
            Assert.Equal("写一份需求文档。", homework.HMSpec);
            Assert.True(homework.HMAttachFileExist);
            Assert.Equal("template.txt", homework.HMAttachFileName);
            Assert.Equal("王老师", homework.HMEvalTeacher);
            Assert.Equal("95", homework.HMEvalScore);
            Assert.Equal("很好", homework.HMEvalText);
            Assert.Equal("comment.txt", homework.HMEvalFileName);
            Assert.True(homework.HMEvalFileExist);
            BSDetailObject bare = Bloodsuger.ClGetCourseNodeDetail(Find("软件工程", "课程作业", "设计文档"), null, null).Value;
            Assert.True(bare.HMIsUploadable);
            Assert.False(bare.HMAttachFileExist);
            Assert.False(bare.HMEvalFileExist);

            BSDetailObject document = Bloodsuger.ClGetCourseNodeDetail(Find("软件工程", "课程文件", "第二讲 需求"), null, null).Value;
            Assert.Equal(BSObjectType.COURSEWARE, document.Type);
            Assert.Equal("第二讲 需求", document.CWTitle);
            Assert.Equal("lecture2.txt", document.CWFileName);
            Assert.Equal("需求工程", document.CWDescript);
            Assert.Equal("27B", document.CWFileSize);
            Assert.Equal("2026-09-17", document.CWUploadTime);

            Assert.False(Bloodsuger.ClGetCourseNodeDetail(Find("软件工程"), null, null).Result);
        }

        [Fact]
        public void MarkReadReachesTheParentsOnceAllTheirChildrenAreRead()
        {
            Login("2026010001", "secret1");
            TBSNode course = Find("数据结构");
            TBSNode notices = Find("数据结构", "课程公告");
            TBSNode notice = Find("数据结构", "课程公告", "习题课");
            // Reading the course's only unread notice also marks its folder, but not the course,
            // whose other folders are still unread.
            Assert.Equal(new[] { notice, notices }, Bloodsuger.DcMarkRead(notice, true));
            Assert.Equal(new[] { Find("数据结构", "课程文件"), Find("数据结构", "课程文件", "线性表") },
                Bloodsuger.DcMarkRead(Find("数据结构", "课程文件"), true));
            TBSNode assignments = Find("数据结构", "课程作业");
            // Once the last folder is read, the course itself turns read and comes last in the
            // list.
            Assert.Equal(new[] { assignments, Find("数据结构", "课程作业", "链表实现"), course },
                Bloodsuger.DcMarkRead(assignments, true));

            // Unmarking one notice makes its folder and the course unread again in the same call.
            Assert.Equal(new[] { notice, notices, course }, Bloodsuger.DcMarkRead(notice, false));
            // Marking from the root reaches down to the courses.
            Assert.Contains(course, Bloodsuger.DcMarkRead(Info.BSUpdateInfo.NewBorn[0].second, true));
        }

        [Fact]
        public void NoticeAndSynchronizeFlagsAreKeptForTheNextLogin()
        {
            Login("2026010001", "secret1");
            Assert.True(Find("软件工程").Noticable);
            // The two flags are set on different courses, so each change can be checked on its
            // own.
            Bloodsuger.DcSetCourseNoticable(Find("软件工程"), false);
            Bloodsuger.DcSetCourseSynchronizable(Find("数据结构"), false);

            // This login builds a new instance in the same working directory, so these values come
            // from the local data saved by the first one.
            Login("2026010001", "secret1");
            Assert.False(Find("软件工程").Noticable);
            Assert.True(Find("软件工程").Synchronizable);
            Assert.True(Find("数据结构").Noticable);
            Assert.False(Find("数据结构").Synchronizable);
        }

        [Fact]
        public void UploadableSummaryReportAndLogout()
        {
            Login("2026010001", "secret1");
            Assert.False(Bloodsuger.DcUploadable(Find("软件工程", "课程作业", "需求分析")));
            Assert.True(Bloodsuger.DcUploadable(Find("软件工程", "课程作业", "设计文档")));
            Assert.Equal("软件工程", Bloodsuger.DcGetCourseSummary(Find("软件工程")));
            // A report exists for a course node but not for a folder under it.
            Assert.True(Bloodsuger.ClGetCourseReport(Find("软件工程"), null, null).Result);
            Assert.False(Bloodsuger.ClGetCourseReport(Find("软件工程", "课程作业"), null, null).Result);
            BooleanArgs<string> logout = Bloodsuger.ClLougoutBloodsuger(null, null);
            Assert.True(logout.Result);
            Assert.Equal("Logout success!", logout.Value);
            // After logout, the same instance can load again.
            Assert.True(Bloodsuger.ClLoadBloodsuger("2026010001", "secret1", CourseDisplayMode.LOGIN, null, null).Result);
        }
    }
}
