/*
 * Translates tokenizer token types into binary operators and gives each operator an integer
 * priority. GetBinaryOperator returns null for any token without a binary meaning, so one call
 * both tests and converts a token. GetOperatorPriority must list every BinaryOperator value,
 * because any unlisted value throws.
 */
using PseudoInterpreter.Tokenizer;

namespace PseudoInterpreter.Ast
{
    internal static class AstParserHelper
    {
        /// <summary>
        /// Maps each token type to its binary operator one-to-one; the nullable return is the only
        /// sign that a token is not a binary operator.
        /// </summary>
        internal static BinaryOperator? GetBinaryOperator(TokenType tokenType)
        {
            switch (tokenType)
            {
                // Assignment is treated as a binary operator here, so it goes through the same
                // priority table as arithmetic.
                case TokenType.Assignment:
                    return BinaryOperator.Assign;
                case TokenType.Different:
                    return BinaryOperator.Different;
                case TokenType.Div:
                    return BinaryOperator.Div;
                case TokenType.Equal:
                    return BinaryOperator.Equal;
                case TokenType.Greater:
                    return BinaryOperator.Greater;
                case TokenType.GreaterEqual:
                    return BinaryOperator.GreaterEqual;
                case TokenType.Less:
                    return BinaryOperator.Less;
                case TokenType.LessEqual:
                    return BinaryOperator.LessEqual;
                case TokenType.LogicalAnd:
                    return BinaryOperator.LogicalAnd;
                case TokenType.LogicalOr:
                    return BinaryOperator.LogicalOr;
                case TokenType.Minus:
                    return BinaryOperator.Minus;
                case TokenType.Mult:
                    return BinaryOperator.Mult;
                case TokenType.Plus:
                    return BinaryOperator.Plus;
                case TokenType.Remainder:
                    return BinaryOperator.Remainder;
                case TokenType.Union:
                    return BinaryOperator.Union;
                case TokenType.Intersection:
                    return BinaryOperator.Intersection;
                case TokenType.ElementOf:
                    return BinaryOperator.ElementOf;
                case TokenType.NotElementOf:
                    return BinaryOperator.NotElementOf;
                case TokenType.SetMinus:
                    return BinaryOperator.SetMinus;
                case TokenType.SupersetOf:
                    return BinaryOperator.SupersetOf;
                case TokenType.SubsetOf:
                    return BinaryOperator.SubsetOf;
                case TokenType.SupersetOfEqual:
                    return BinaryOperator.SupersetOfEqual;
                case TokenType.SubsetOfEqual:
                    return BinaryOperator.SubsetOfEqual;
                // Any token without a case here yields null rather than an exception.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Ranks operators on a fixed scale from 600 to 1000, with operators in one group sharing a
        /// value. For example, Plus and Minus both get 900 and tie, while Mult at 1000 ranks above
        /// them.
        /// </summary>
        internal static int GetOperatorPriority(BinaryOperator op)
        {
            switch (op)
            {
                case BinaryOperator.Minus:
                case BinaryOperator.Plus:
                case BinaryOperator.SetMinus:
                    return 900;

                case BinaryOperator.Mult:
                case BinaryOperator.Div:
                case BinaryOperator.Remainder:
                case BinaryOperator.Intersection:
                    return 1000;

                // Union sits at 950, between Intersection (1000) and SetMinus (900), so the three
                // set operators do not share one rank.
                case BinaryOperator.Union:
                    return 950;

                case BinaryOperator.LogicalAnd:
                    return 750;

                case BinaryOperator.LogicalOr:
                    return 700;

                // Assign has the lowest rank of all, 600, below LogicalOr at 700.
                case BinaryOperator.Assign:
                    return 600;

                // Comparisons and the set-membership and subset tests all share 800, above the
                // logical operators and below arithmetic.
                case BinaryOperator.Greater:
                case BinaryOperator.GreaterEqual:
                case BinaryOperator.Less:
                case BinaryOperator.LessEqual:
                case BinaryOperator.Equal:
                case BinaryOperator.Different:
                case BinaryOperator.ElementOf:
                case BinaryOperator.NotElementOf:
                case BinaryOperator.SubsetOf:
                case BinaryOperator.SupersetOf:
                case BinaryOperator.SubsetOfEqual:
                case BinaryOperator.SupersetOfEqual:
                    return 800;

                // Reached only by a BinaryOperator value with no case above.
                default:
                    throw new System.Exception("BinaryOperator was changed");
            }
        }
    }
}
