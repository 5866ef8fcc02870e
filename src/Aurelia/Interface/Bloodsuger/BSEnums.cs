/*
 * Node kinds of the course tree, kinds of item detail, and display modes, of which LOGIN is the
 * only one.
 */
namespace Aurelia.Interface.Bloodsuger
{
    public enum BSNodeType
    {
        BLOODSUGER,
        COURSE,
        SUBFOLDER,
        COURSEOBJ
    }

    public enum BSObjectType
    {
        NOTICE,
        HOMEWORK,
        COURSEWARE
    }

    public enum CourseDisplayMode
    {
        LOGIN
    }
}
