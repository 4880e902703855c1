/*
 * AST node for a range of an array, given by an array expression plus start and end expressions,
 * all public fields.
 */
using System;

namespace PseudoInterpreter.Ast
{
    public class ArrayRangeExpression : Expression
    {
        public Expression Array, Start, End;

        public ArrayRangeExpression() : base(NodeType.ArrayRangeExpression) { }
    }
}
