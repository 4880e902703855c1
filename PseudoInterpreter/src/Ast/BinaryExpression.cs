/*
 * AST node pairing a BinaryOperator with left and right operand expressions, all three set after
 * construction.
 */
namespace PseudoInterpreter.Ast
{
    public sealed class BinaryExpression : Expression
    {
        public BinaryOperator Operator;
        public Expression Left;
        public Expression Right;

        public BinaryExpression()
            : base(NodeType.BinaryExpression)
        {
        }
    }
}
