/*
 * AST node for an array literal: a Constant-derived node holding an ordered list of element
 * expressions, created empty.
 */
using System.Collections.Generic;

namespace PseudoInterpreter.Ast
{
    public sealed class ArrayInitializationExpression : Constant
    {
        public List<Expression> Values;

        public ArrayInitializationExpression()
            : base(NodeType.ArrayInitializationExpression)
        {
            Values = new List<Expression>();
        }
    }
}
