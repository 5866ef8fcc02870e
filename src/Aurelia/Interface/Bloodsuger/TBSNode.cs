/*
 * One node of the course tree, with all its display state set once by the constructor. It does not
 * override equality, so the tests match nodes, and the parents in NewBorn pairs, by reference.
 */
namespace Aurelia.Interface.Bloodsuger
{
    /// <summary>
    /// 课程树上的一个结点
    /// </summary>
    public class TBSNode
    {
        public TBSNode(BSNodeType type, string header, int unreadCount, bool redCross, bool synchronizable, bool noticable)
        {
            Type = type;
            Header = header;
            UnreadCount = unreadCount;
            RedCross = redCross;
            Synchronizable = synchronizable;
            Noticable = noticable;
        }

        public BSNodeType Type { get; private set; }

        public string Header { get; private set; }

        public int UnreadCount { get; private set; }

        public bool RedCross { get; private set; }

        public bool Synchronizable { get; private set; }

        public bool Noticable { get; private set; }
    }
}
