/*
 * Statement node that wraps one expression so it can stand where a statement is expected, such as
 * in a block body.
 */
namespace PseudoInterpreter.Ast
{
    public sealed class ExpressionStatement : Statement
    {
        public Expression Expression;

        public ExpressionStatement()
            : base(NodeType.ExpressionStatement)
        {
        }

        public ExpressionStatement(Expression expression) : this()
        {
            Expression = expression;
        }
    }
}
