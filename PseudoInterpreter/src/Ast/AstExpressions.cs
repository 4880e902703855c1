/*
 * Enumerations of the binary, unary and grouping operator kinds for expression nodes, covering
 * comparison, arithmetic, logic, assignment and set operators.
 */
using System.Numerics;
using PseudoInterpreter.Recursive;

namespace PseudoInterpreter.Ast
{
	public enum BinaryOperator
	{
		Greater, GreaterEqual, Less, LessEqual, Equal, Different, Minus, Plus, Mult, Div, Remainder,
		LogicalAnd, LogicalOr, Assign,
		SetMinus, ElementOf, NotElementOf, Union, Intersection,
		SubsetOf, SupersetOf, SubsetOfEqual, SupersetOfEqual
	}

	public enum GroupType
	{
		Group, Ceiling, Floor
	}

	public enum UnaryOperator
	{
		LogicalNot, Opposite
	}
}
