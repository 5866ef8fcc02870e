/*
 * Carries the outcome of loading or switching the course display: the mode, the tree changes as
 * new and modified nodes, and a log text.
 */
using System.Collections.Generic;

namespace Aurelia.Interface.Bloodsuger
{
    public class BSModeInfo
    {
        public BSModeInfo(CourseDisplayMode mode, BSUpdateInfo updateInfo, string log)
        {
            Mode = mode;
            BSUpdateInfo = updateInfo;
            Log = log;
        }

        public CourseDisplayMode Mode { get; private set; }

        public BSUpdateInfo BSUpdateInfo { get; private set; }

        public string Log { get; private set; }
    }

    public class BSUpdateInfo
    {
        /// <summary>
        /// 新结点，以及它的父结点
        /// </summary>
        public List<Pair<TBSNode, TBSNode>> NewBorn = new List<Pair<TBSNode, TBSNode>>();

        /// <summary>
        /// Nodes whose state or local files changed; after a course download, the tests read the
        /// headers of the fetched items from here.
        /// </summary>
        public List<TBSNode> Modified = new List<TBSNode>();

        public string Log;
    }
}
