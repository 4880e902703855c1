/*
 * Loop statement node holding a start expression, an end expression, a body statement and a
 * ForIterationType. The four-argument constructor takes the iteration type first, unlike the field
 * order.
 */
namespace PseudoInterpreter.Ast
{
    public sealed class ForStatement : Statement
    {
        public Expression Initial;
        public Expression End;
        public Statement Body;
        public ForIterationType IterationType;

        public ForStatement()
            : base(NodeType.ForStatement)
        {
        }

        public ForStatement(ForIterationType iterationType, Expression initial, Expression end, Statement body)
            : this()
        {
            Initial = initial;
            IterationType = iterationType;
            End = end;
            Body = body;
        }
    }
}
