/*
 * Statement node holding a program's top-level statements in an ordered Body list, created empty
 * and appended to by the sequence constructor.
 */
using System.Collections.Generic;

namespace PseudoInterpreter.Ast
{
    public sealed class ProgramStatement : Statement
    {
        public List<Statement> Body;

        public ProgramStatement()
            : base(NodeType.ProgramStatement)
        {
            Body = new List<Statement>();
        }

        public ProgramStatement(IEnumerable<Statement> statements)
            : this()
        {
            Body.AddRange(statements);
        }
    }
}
