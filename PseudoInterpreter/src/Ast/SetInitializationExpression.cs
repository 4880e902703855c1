/*
 * Constant node for a set literal whose element expressions are kept in the Values list.
 */
using System.Collections.Generic;

namespace PseudoInterpreter.Ast
{
    public sealed class SetInitializationExpression : Constant
    {
        public List<Expression> Values;
        public SetInitializationExpression() : base(NodeType.SetInitializationExpression)
        {
            // Values starts as an empty list rather than null, so elements can be added without a
            // null check.
            Values = new List<Expression>();
        }

    }
}
