/*
 * Abstract base for constant expression nodes; each subclass passes its own node type up the
 * chain.
 */
namespace PseudoInterpreter.Ast
{
    public abstract class Constant : Expression
    {
        public Constant(NodeType type) : base(type) { }
    }
}
