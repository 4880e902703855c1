/*
 * Enumerations naming every kind of syntax-tree node (statements, expressions and constants) and
 * the two step directions, Upto and Downto, a counted for loop can take.
 */
using System.Numerics;
using PseudoInterpreter.Recursive;

namespace PseudoInterpreter.Ast
{
	public enum NodeType
	{
		ForStatement, IfStatement, WhileStatement, ReturnStatement,
		BlockStatement, ProgramStatement, CallExpression, FunctionDeclaration,
		ArrayExpression, MemberAccessor, UnaryExpression, BinaryExpression, ArrayRangeExpression,
		GroupExpression, Identifier, ConstantInteger, ConstantFloat, ConstantInfinity, ConstantNil,
		ConstantEmptySet, SetInitializationExpression, ArrayInitializationExpression,
		ExpressionStatement, PrintStatement, RepeatStatement, SwapStatement, ForEachStatement
	}

	public enum ForIterationType
	{
		Upto, Downto
	}
}
