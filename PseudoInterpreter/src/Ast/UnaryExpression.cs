/*
 * Syntax node that applies one UnaryOperator to a single Argument expression.
 */
namespace PseudoInterpreter.Ast
{
    public sealed class UnaryExpression : Expression
    {
        public UnaryOperator Operator;
        public Expression Argument;

        public UnaryExpression()
            : base(NodeType.UnaryExpression)
        {
        }
    }
}
