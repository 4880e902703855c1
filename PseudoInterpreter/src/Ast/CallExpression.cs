/*
 * AST node for a call: the callee expression plus an ordered argument list that starts empty.
 */
using System.Collections.Generic;

namespace PseudoInterpreter.Ast
{
    public sealed class CallExpression : Expression
    {
        public Expression Function;
        public List<Expression> Arguments;

        public CallExpression() : base(NodeType.CallExpression)
        {
            Arguments = new List<Expression>();
        }
    }
}
