/*
 * Builds tree nodes for an IBloodsuger: one call for each ordinary node, and one for the tree root
 * of a display mode.
 */
namespace Aurelia.Interface.Bloodsuger
{
    public interface IBSNodeFactory
    {
        TBSNode CreateBloodsugerNodeActor(BSNodeType type, string header, int unreadCount, bool redCross, bool synchronizable, bool noticable);

        TBSNode GetBloodsugerTreeActor(CourseDisplayMode mode);
    }
}
