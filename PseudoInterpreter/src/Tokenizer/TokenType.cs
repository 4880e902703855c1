/*
 * Enumerates every token kind the tokenizer can emit: keywords, delimiters, operators, constants,
 * floor and ceiling brackets, and set notation.
 */
using System;

namespace PseudoInterpreter.Tokenizer
{
    public enum TokenType
    {
        /// <summary>
        /// Delimiters come in Start/End pairs (block, indexer, group, floor, ceiling, set), each
        /// opening kind having its own closing kind.
        /// </summary>
        StartBlock, EndBlock,
        For, To, While, If, Else,
        StartIndexer, EndIndexer,
        Assignment, Identifier,
        StartGroup, //Aussi appellé LeftParenthesis
        EndArgument, //On pourrait dire SeparatorParameter
        EndGroup, //Aussi appellé RightParenthesis
        Plus, Minus, Range,
        Div, Mult, Remainder,
        Greater, GreaterEqual, Less, LessEqual,
        Equal, Different,
        LogicalAnd, LogicalOr,
        LogicalNot,
        Infinity, Nil,
        MemberAccessor, Return,
        /// <summary>
        /// Integer and floating constants are already told apart when tokenizing.
        /// </summary>
        ConstantDouble, ConstantInteger,
        /// <summary>
        /// EndInput marks the end of the source text, separate from the end of a statement.
        /// </summary>
        EndStatement, EndInput,
        StartFloor, EndFloor,
        StartCeiling, EndCeiling,
        Print,
        Repeat, Until,
        Downto, Swap, DoubleArrow, Then,
        StartSet, EndSet,
        /// <summary>
        /// Negated membership has its own kind instead of LogicalNot followed by ElementOf.
        /// </summary>
        Union, Intersection, ElementOf, NotElementOf, SupersetOf, SubsetOf, SupersetOfEqual, SubsetOfEqual, EmptySet, SetMinus, Each
    }
}
