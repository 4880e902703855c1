/*
 * Statement node carrying two operand expressions, Left and Right, set in that order by the
 * two-argument constructor.
 */
namespace PseudoInterpreter.Ast
{
    public sealed class SwapStatement : Statement
    {
        public Expression Left;
        public Expression Right;

        public SwapStatement()
            : base(NodeType.SwapStatement)
        {
        }

        public SwapStatement(Expression left, Expression right)
            : this()
        {
            Left = left;
            Right = right;
        }
    }
}
