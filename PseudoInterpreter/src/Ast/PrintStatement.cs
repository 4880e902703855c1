/*
 * Statement node holding the single expression given as its argument, as one Argument rather than
 * a list.
 */
namespace PseudoInterpreter.Ast
{
    public sealed class PrintStatement : Statement
    {
        public Expression Argument;

        public PrintStatement()
            : base(NodeType.PrintStatement)
        {
        }

        public PrintStatement(Expression argument) : this()
        {
            Argument = argument;
        }
    }
}
