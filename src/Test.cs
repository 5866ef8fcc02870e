/*
 * Logs in with the user name and password taken from the first two command-line arguments, then
 * prints the loaded course tree as indented text. A failed login prints a message and exits.
 */
using System;
using System.Collections.Generic;
using Aurelia;
using Aurelia.Interface;
using Aurelia.Interface.Bloodsuger;
using SystemCore.UIInterface;

namespace SystemCore
{
    class Test
    {
        static void Main(string[] argv) 
        {   
            IBloodsuger bloodsuger = new BloodsugerFactory().CreateBloodsugerBehave();
            BooleanArgs<BSModeInfo> login = bloodsuger.ClLoadBloodsuger(argv[0], argv[1], CourseDisplayMode.LOGIN, null, null);
            if (!login.Result)
            {
                Console.WriteLine("Login failed.");
                return;
            }
            //每个结点的标题缩进在它的父结点之下
            Dictionary<TBSNode, string> indent = new Dictionary<TBSNode, string>();
            // Pairs arrive as (child, parent) in depth-first order, so a parent's own pair always
            // comes before its children's pairs. Only the root never appears as a child, so it
            // gets an empty indent and its summary line just before its first child is printed.
            foreach (Pair<TBSNode, TBSNode> pair in login.Value.BSUpdateInfo.NewBorn)
            {
                if (!indent.ContainsKey(pair.second))
                {
                    indent[pair.second] = "";
                    Console.WriteLine(bloodsuger.DcGetCourseSummary(pair.second));
                }
                indent[pair.first] = indent[pair.second] + "  ";
                Console.WriteLine(indent[pair.first] + pair.first.Header);
            }
        }
    }
}
