/*
 * Builds plain TBSNode objects straight from the values given, plus a fixed root node for the
 * tree.
 */
using Aurelia.Interface.Bloodsuger;

namespace Aurelia.UI.Bloodsuger
{
    /// <summary>
    /// 为拥有它的 IBloodsuger 生成课程树的结点
    /// </summary>
    public class BSNodeFactory : IBSNodeFactory
    {
        private IBloodsuger _owner;

        public BSNodeFactory(IBloodsuger owner)
        {
            _owner = owner;
        }

        public TBSNode CreateBloodsugerNodeActor(BSNodeType type, string header, int unreadCount, bool redCross, bool synchronizable, bool noticable)
        {
            return new TBSNode(type, header, unreadCount, redCross, synchronizable, noticable);
        }

        public TBSNode GetBloodsugerTreeActor(CourseDisplayMode mode)
        {
            // The mode is ignored. The root has an empty header, no unread items and no red cross,
            // and is both synchronizable and noticable.
            return new TBSNode(BSNodeType.BLOODSUGER, "", 0, false, true, true);
        }
    }
}
