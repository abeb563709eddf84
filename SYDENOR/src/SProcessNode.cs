/*
 * Runs a node tree from a single root and provides factory methods for the node types. The default
 * root is a ParallelNode that never finishes, so nodes added to GetRoot() keep being ticked side
 * by side. updateProcessNode ticks the root once per call.
 */
namespace SYDENOR
{
    public class SProcessNode
    {
        private BaseNode _rootNode = new ParallelNode(true);

        public static SequenceNode CreateSequence()
        {
            return new SequenceNode();
        }

        public static ParallelNode CreateParallel()
        {
            return new ParallelNode();
        }

        public static WaitSecondNode CreateWaitTime(float second)
        {
            WaitSecondNode node = new WaitSecondNode();
            // Sets the interval now; the timer itself is restarted when the node is reset or first
            // runs.
            node.SetWaitSecond(second);
            return node;
        }

        public static DebugNode CreateDebug(string info)
        {
            return new DebugNode()
            {
                _info = info
            };
        }

        public static ActionNode CreateAction()
        {
            return new ActionNode();
        }


        public void SetRoot(BaseNode root)
        {
            _rootNode = root;
        }

        public BaseNode GetRoot()
        {
            return _rootNode;
        }

        public void updateProcessNode()
        {
            if (_rootNode != null)
            {
                // The root is ticked through NodeUpdate, so a root that has finished stays
                // inactive until it is reset.
                _rootNode.NodeUpdate();
            }
        }

        public bool IsRootActive()
        {
            return _rootNode.IsNodeActive();
        }


    }
}
