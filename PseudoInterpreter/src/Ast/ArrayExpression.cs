/*
 * AST node for indexing a single array element; it stores the array expression and the index
 * expression as public fields.
 */
using System;

namespace PseudoInterpreter.Ast
{
    public sealed class ArrayExpression: Expression
    {
        public Expression Array, Index;
        public ArrayExpression() : base(NodeType.ArrayExpression)
        {
        }
    }
}
