/*
 * Loop statement node pairing a test expression with a body statement; the constructor takes the
 * test first.
 */
namespace PseudoInterpreter.Ast
{
    public sealed class RepeatStatement : Statement
    {
        public Expression Test;
        public Statement Body;

        public RepeatStatement()
            : base(NodeType.RepeatStatement)
        {
        }

        public RepeatStatement(Expression test, Statement body)
            : this()
        {
            Test = test;
            Body = body;
        }
    }
}
