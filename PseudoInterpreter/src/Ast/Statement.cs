/*
 * Abstract base for statement nodes; it only forwards the node type to Node.
 */
namespace PseudoInterpreter.Ast
{
    public abstract class Statement : Node
    {
        public Statement(NodeType type):base(type) { }
    }
}
