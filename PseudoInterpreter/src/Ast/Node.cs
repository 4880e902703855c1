/*
 * Root of the AST hierarchy; NodeType is fixed by the constructor, and its setter is private to
 * Node.
 */
namespace PseudoInterpreter.Ast {
    public abstract class Node {
        public NodeType NodeType { get; private set; }
        
        public Node(NodeType type)
        {
            NodeType = type;
        }
    }
}
