/*
 * Abstract base for every expression node, carrying a public IsLeftAssignable flag that stays
 * false unless set.
 */
namespace PseudoInterpreter.Ast
{
    public abstract class Expression:Node
    {
        public bool IsLeftAssignable;
        public Expression(NodeType type) : base(type)
        {
        }
    }
}
