/*
 * AST node for a statement block: an ordered Body list, created empty, which the second
 * constructor fills by appending the given statements in order.
 */
using System.Collections.Generic;

namespace PseudoInterpreter.Ast
{
    public sealed class BlockStatement : Statement
    {
        public List<Statement> Body;

        public BlockStatement()
            : base(NodeType.BlockStatement)
        {
            Body = new List<Statement>();
        }

        public BlockStatement(IEnumerable<Statement> stats) : this()
        {
            Body.AddRange(stats);
        }
    }
}
