/*
 * Loop syntax node holding a Test expression and a Body statement; the parameterless constructor
 * sets NodeType.WhileStatement, and the two-argument constructor chains to it before storing both
 * parts.
 */
namespace PseudoInterpreter.Ast
{
    public sealed class WhileStatement : Statement
    {
        public Expression Test;
        public Statement Body;

        public WhileStatement()
            : base(NodeType.WhileStatement)
        {
        }

        public WhileStatement(Expression test, Statement body)
            : this()
        {
            Test = test;
            Body = body;
        }
    }
}
