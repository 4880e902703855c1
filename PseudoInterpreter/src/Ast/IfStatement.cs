/*
 * Conditional statement node with a test expression, a consequent statement and an alternate
 * statement, all set together by the three-argument constructor.
 */
namespace PseudoInterpreter.Ast
{
    public sealed class IfStatement : Statement
    {
        public Expression Test;
        public Statement Consequent;
        public Statement Alternate;

        public IfStatement()
            : base(NodeType.IfStatement)
        {
        }

        public IfStatement(Expression test, Statement consequent, Statement alternate)
            : this()
        {
            Test = test;
            Consequent = consequent;
            Alternate = alternate;
        }
    }
}
