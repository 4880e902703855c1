/*
 * Turns a text stream into a ProgramStatement tree by tokenizing it once and then walking the
 * token array with recursive-descent rules, most of which are generator methods run by the
 * StackMachine base. Every rule reads and advances the shared Index cursor over Tokens. A rule
 * that fails puts Index back where it began and yields or returns null, so its caller can try
 * another rule from the same token. A rule gets a nested rule's value in one of two ways: it calls
 * CallImmediate, or it yields a Call with a Result holder and reads the holder once the yield
 * resumes. Failures write a message to ParseError, which ParseTree throws when a top-level
 * statement comes back null.
 */
using PseudoInterpreter.Recursive;
using PseudoInterpreter.Tokenizer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PseudoInterpreter.Ast
{
    public sealed class AstParser : StackMachine
    {
        /// <summary>
        /// Built over the constructor's reader; no tokens are produced until ParseTree runs.
        /// </summary>
        readonly Tokenizer.Tokenizer Tokenizer;

        public AstParser(TextReader reader) : base()
        {
            Tokenizer = new Tokenizer.Tokenizer(reader);
        }

        /// <summary>
        /// Filled by ParseTree. The rules index it at Index without bounds checks and stop on the
        /// tokens they expect, while ParseTree itself stops at EndInput or at the end of the array.
        /// </summary>
        Token[] Tokens;
        /// <summary>
        /// The single cursor shared by every rule. A rule saves its entry value in a local named
        /// initial and restores it on failure. This is what lets ParseStatement and
        /// ParseSimpleExpression try one alternative after another from the same token.
        /// </summary>
        int Index = 0;
        /// <summary>
        /// Latest failure message. Each Error helper overwrites it, so after several alternatives
        /// have been probed it holds the message from the most recent failed attempt, not
        /// necessarily the first.
        /// </summary>
        Exception ParseError = null;


        /// <summary>
        /// Parses statements one after another until EndInput, allowing function declarations and
        /// refusing return statements at this level. For the tokens Print, an expression and
        /// EndStatement, the loop runs once and the program holds one PrintStatement.
        /// </summary>
        public ProgramStatement ParseTree()
        {
            // Tokenizes the whole input up front and resets the cursor, so parsing starts from the
            // first token.
            Tokens = Tokenizer.Tokenize().ToArray();
            Index = 0;

            var statements = new List<Statement>();

            while(Index < Tokens.Length)
            {
                // EndInput ends the program; the loop condition also stops if the array runs out
                // first.
                if (Tokens[Index].TokenType == TokenType.EndInput)
                    break;

                // The arguments true, false allow function declarations and refuse return at the
                // top level; nested statements use the parameterless overload, which flips both.
                var nStatement = CallImmediate(ParseStatement(true, false));
                // A null statement means no rule could parse one here. The stored ParseError
                // describes the latest failure, and the fallback exception covers a failure that
                // recorded no message.
                if (nStatement == null)
                    throw ParseError ?? new InvalidOperationException("![Ops... This exceptional situation was not expected]");

                statements.Add(nStatement);
            }

            // Statements keep their source order.
            return new ProgramStatement(statements);
        }

        #region "Statements"

        /// <summary>
        /// Parses Return, an expression and EndStatement. The expression is not null-checked.
        /// ParseExpression restores Index when it fails, so Return followed directly by
        /// EndStatement builds a ReturnStatement with a null expression.
        /// </summary>
        private ReturnStatement ParseReturnStatement()
        {
            var initial = Index;

            // ParseStatement calls this only on a Return token, so this branch matters only for
            // other callers.
            if(Tokens[Index].TokenType != TokenType.Return)
            {
                ErrorTokenMismatch(TokenType.Return, Tokens[Index], Index);
                return null;
            }
            Index++;

            var expression = CallImmediate(ParseExpression());
            if (Tokens[Index].TokenType != TokenType.EndStatement)
            {
                ErrorTokenMismatch(TokenType.EndStatement, Tokens[Index], Index);
                // Undoing the consumed Return lets the caller see the statement's first token
                // again.
                Index = initial;
                return null;
            }

            Index++;

            return new ReturnStatement(expression);
        }

        /// <summary>
        /// Parses Print, a required expression and EndStatement. A missing Print token gives null
        /// without a message, unlike the other failures in this rule.
        /// </summary>
        private PrintStatement ParsePrintStatement()
        {
            var initial = Index;

            if (Tokens[Index].TokenType != TokenType.Print)
            {
                return null;
            }
            Index++;

            // The expression ends at the first token ParseExpression does not read as a binary
            // operator, and that token must be EndStatement.
            var expression = CallImmediate(ParseExpression());
            if (expression == null)
            {
                ErrorExpressionExpected(Tokens[Index], Index);
                Index = initial;
                return null;
            }

            if (Tokens[Index].TokenType != TokenType.EndStatement)
            {
                ErrorTokenMismatch(TokenType.EndStatement, Tokens[Index], Index);
                Index = initial;
                return null;
            }

            Index++;

            return new PrintStatement(expression);
        }

        /// <summary>
        /// Parses Swap, a left operand, DoubleArrow, a right operand and EndStatement. Each operand
        /// is a full expression that ends where ParseExpression finds no further binary operator,
        /// and the token there must be DoubleArrow or EndStatement respectively.
        /// </summary>
        private SwapStatement ParseSwapStatement()
        {
            var initial = Index;

            if (Tokens[Index].TokenType != TokenType.Swap)
            {
                return null;
            }
            Index++;

            var left = CallImmediate(ParseExpression());
            if (left == null)
            {
                ErrorExpressionExpected(Tokens[Index], Index);
                Index = initial;
                return null;
            }
            // A BinaryExpression passes whatever its IsLeftAssignable says. Any other operand
            // needs the flag, which ParseVariableExpression clears for chains that contain a call.
            if (!left.IsLeftAssignable && !(left is BinaryExpression))
            {
                Index = initial;
                // Index is already back at the Swap token, and that start position is what the
                // message reports.
                Error("Left operand of swap must be assignable", initial);
                return null;
            }

            if(Tokens[Index].TokenType != TokenType.DoubleArrow)
            {
                ErrorTokenMismatch(TokenType.DoubleArrow, Tokens[Index], Index);
                Index = initial;
                return null;
            }
            Index++;

            var right = CallImmediate(ParseExpression());
            if (right == null)
            {
                ErrorExpressionExpected(Tokens[Index], Index);
                Index = initial;
                return null;
            }
            if (!right.IsLeftAssignable && !(right is BinaryExpression))
            {
                Index = initial;
                Error("Right operand of swap must be assignable", initial);
                return null;
            }

            if (Tokens[Index].TokenType != TokenType.EndStatement)
            {
                ErrorTokenMismatch(TokenType.EndStatement, Tokens[Index], Index);
                Index = initial;
                return null;
            }

            Index++;

            return new SwapStatement(left, right);
        }

        /// <summary>
        /// Parses an expression followed by EndStatement. This is the fallback for every statement
        /// that does not start with a keyword. When ParseExpression fails it restores Index, so a
        /// lone EndStatement still passes the test below and yields an ExpressionStatement with a
        /// null expression.
        /// </summary>
        private ExpressionStatement ParseExpressionStatement()
        {
            var initial = Index;

            var expr = CallImmediate(ParseExpression());

            if (Tokens[Index].TokenType != TokenType.EndStatement)
            {
                ErrorTokenMismatch(TokenType.EndStatement, Tokens[Index], Index);
                Index = initial;
                return null;
            }

            Index++;

            return new ExpressionStatement(expr);
        }

        /// <summary>
        /// Parses While, a condition, EndStatement and a block, in that order, then builds the
        /// WhileStatement from the condition and the block holder.
        /// </summary>
        private IEnumerable<Result<WhileStatement>> ParseWhileStatement()
        {
            var initial = Index;

            // Holder for the block parse; the block is read from it when the statement is built
            // after the Call yield resumes.
            var block = new Result<BlockStatement>();

            {
                if(Tokens[Index].TokenType != TokenType.While)
                {
                    ErrorTokenMismatch(TokenType.While, Tokens[Index], Index);
                    yield return null;
                }
                Index++;

                // ParseExpression has already recorded its own message and restored its start, so
                // only this rule's start is restored here.
                var expr = CallImmediate(ParseExpression());
                if (expr == null)
                {
                    Index = initial;
                    yield return null;
                }

                if (Tokens[Index].TokenType != TokenType.EndStatement)
                {
                    ErrorTokenMismatch(TokenType.EndStatement, Tokens[Index], Index);
                    Index = initial;
                    yield return null;
                }
                Index++;


                // The block is a generator rule, so it goes through a yielded Call, and its result
                // is read from block afterwards.
                yield return Call<WhileStatement, BlockStatement>(ParseBlockStatement(), block);

                yield return new WhileStatement(expr, block);
            }
        }

        /// <summary>
        /// Parses Repeat, a body, Until, a condition and EndStatement. The body is a block when
        /// EndStatement follows Repeat directly. Otherwise it is one nested statement, so Repeat,
        /// Print x, EndStatement, Until, cond, EndStatement is accepted.
        /// </summary>
        private IEnumerable<Result<RepeatStatement>> ParseRepeatStatement()
        {
            var initial = Index;
            Expression expr;
            Statement body;
            {
                if (Tokens[Index].TokenType != TokenType.Repeat)
                {
                    ErrorTokenMismatch(TokenType.Repeat, Tokens[Index], Index);
                    yield return null;
                }
                Index++;

                body = null;
                
                if (Tokens[Index].TokenType == TokenType.EndStatement)
                {
                    // Skips the EndStatement that marks the block form.
                    Index++;
                    var block = new Result<BlockStatement>();
                    yield return Call<RepeatStatement, BlockStatement>(ParseBlockStatement(), block);
                    body = (BlockStatement)block;
                }
                else
                {
                    var st = new Result<Statement>();
                    // A single nested statement goes through the parameterless ParseStatement, so
                    // it may be a return but not a function declaration.
                    yield return Call<RepeatStatement, Statement>(ParseStatement(), st);
                    body = st;

                    if(body == null)
                    {
                        Index = initial;
                        ErrorExpressionExpected(Tokens[Index], Index);
                        yield return null;
                    }
                }

                // Either kind of body must be followed directly by Until.
                if (Tokens[Index].TokenType != TokenType.Until)
                {
                    Index = initial;
                    ErrorTokenMismatch(TokenType.Until, Tokens[Index], Index);
                    yield return null;
                }
                Index++;

                // The condition reaches up to the first token that is not a binary operator, and
                // that token must be EndStatement.
                expr = CallImmediate(ParseExpression());

                if (expr == null)
                {
                    Index = initial;
                    ErrorExpressionExpected(Tokens[Index], Index);
                    yield return null;
                }

                if (Tokens[Index].TokenType != TokenType.EndStatement)
                {
                    Index = initial;
                    ErrorTokenMismatch(TokenType.EndStatement, Tokens[Index], Index);
                    yield return null;
                }

                Index++;
            }

            yield return new RepeatStatement(expr, body);

        }


        /// <summary>
        /// Parses StartBlock, zero or more statements and EndBlock; StartBlock directly followed by
        /// EndBlock gives an empty BlockStatement. Nested statements use the parameterless
        /// ParseStatement, so a return is allowed inside a block and a function declaration is not.
        /// </summary>
        private IEnumerable<Result<BlockStatement>> ParseBlockStatement()
        { 
            var initial = Index;

            var block = new BlockStatement();

            {
                // This failure consumes nothing, so Index still equals initial for the caller.
                if (Tokens[Index].TokenType != TokenType.StartBlock)
                {
                    ErrorTokenMismatch(TokenType.StartBlock, Tokens[Index], Index);
                    yield return null;
                }
                Index++;

                // Reads statements until EndBlock. A failed statement resets Index to StartBlock,
                // so the whole block fails as one unit.
                while(Tokens[Index].TokenType != TokenType.EndBlock)
                {
                    Result<Statement> st;
                    yield return Call<BlockStatement, Statement>(ParseStatement(), st = new Result<Statement>());
                    if ((Statement)st == null)
                    {
                        Index = initial;
                        yield return null;
                    }

                    // The Result holder is added after the null check, so only parsed statements
                    // enter the body.
                    block.Body.Add(st);
                }

                // Consumes the EndBlock that ended the loop.
                Index++;
            }

            yield return block;
        }

        /// <summary>
        /// Parses both for forms. For Each takes one membership expression, splits it into the loop
        /// variable and the collection, and builds a ForEachStatement. The plain form takes a start
        /// expression, To or Downto, and an end expression, and builds a ForStatement. Both forms
        /// then need EndStatement and a block.
        /// </summary>
        private IEnumerable<Result<Statement>> ParseForStatement()
        {
            var initial = Index;

            Expression initialExpr;
            Expression endExpr;

            // Default direction; it is replaced only when Downto is found.
            ForIterationType iterationType = ForIterationType.Upto;
            var body = new Result<BlockStatement>();

            {
                if (Tokens[Index].TokenType != TokenType.For)
                {
                    ErrorTokenMismatch(TokenType.For, Tokens[Index], Index);
                    yield return null;
                }
                Index++;

                if(Tokens[Index].TokenType == TokenType.Each)
                {
                    Index++;
                    initialExpr = CallImmediate(ParseExpression());

                    // The whole expression after Each must have ElementOf at its root. For the
                    // tokens x ElementOf S, the parse gives a BinaryExpression with operator
                    // ElementOf, left x and right S, and passes.
                    if(initialExpr == null || !(initialExpr is BinaryExpression) || ((BinaryExpression)initialExpr).Operator != BinaryOperator.ElementOf)
                    {
                        Error("ForEach initial expression must be a membership", initial);
                        Index = initial;
                        yield return null;
                    }

                    // Only the loop variable on the left must be assignable; the collection on the
                    // right may be any expression.
                    if (!((BinaryExpression)initialExpr).Left.IsLeftAssignable)
                    {
                        Error("Left expression of membership must be assignable", initial);
                        Index = initial;
                        yield return null;
                    }

                    // Splits the membership so that the collection goes into endExpr and the loop
                    // variable into initialExpr, which is the order the ForEachStatement
                    // constructor receives them below.
                    endExpr = ((BinaryExpression)initialExpr).Right;
                    initialExpr = ((BinaryExpression)initialExpr).Left;

                    if (Tokens[Index].TokenType != TokenType.EndStatement)
                    {
                        ErrorTokenMismatch(TokenType.EndStatement, Tokens[Index], Index);
                        Index = initial;
                        yield return null;
                    }
                    Index++;

                    yield return Call<Statement, BlockStatement>(ParseBlockStatement(), body);
                    yield return new ForEachStatement(initialExpr, endExpr, body);
                }
                else
                {
                    // The start expression ends at the first token ParseExpression cannot use as a
                    // binary operator, and that token must be To or Downto.
                    initialExpr = CallImmediate(ParseExpression());

                    // Accepts either a bare assignable target or an assignment such as i
                    // Assignment 1, whose root is a BinaryExpression with the Assign operator.
                    if (initialExpr == null || !(initialExpr.IsLeftAssignable || initialExpr is BinaryExpression && ((BinaryExpression)initialExpr).Operator == BinaryOperator.Assign))
                    {
                        Error("For initial expression must be an assignment or left assignable", initial);
                        Index = initial;
                        yield return null;
                    }

                    if (Tokens[Index].TokenType == TokenType.To)
                    {
                        iterationType = ForIterationType.Upto;
                    }
                    else if (Tokens[Index].TokenType == TokenType.Downto)
                    {
                        iterationType = ForIterationType.Downto;
                    }
                    else
                    {
                        ErrorTokenMismatch(TokenType.To, Tokens[Index], Index);
                        Index = initial;
                        yield return null;
                    }

                    // Consumes To or Downto, whichever set iterationType.
                    Index++;
                    // For i Assignment 1 To n, this gives the end expression n, with the direction
                    // Upto.
                    endExpr = CallImmediate(ParseExpression());

                    if (Tokens[Index].TokenType != TokenType.EndStatement)
                    {
                        ErrorTokenMismatch(TokenType.EndStatement, Tokens[Index], Index);
                        Index = initial;
                        yield return null;
                    }
                    Index++;

                    // The body must be a full block; unlike repeat, a single statement is not
                    // accepted here.
                    yield return Call<Statement, BlockStatement>(ParseBlockStatement(), body);
                    yield return new ForStatement(iterationType, initialExpr, endExpr, body);
                }

            }
        }

        /// <summary>
        /// Parses If, a condition, an optional Then, EndStatement and a block, then an optional
        /// Else. After Else, EndStatement leads to a block, while any other token starts one
        /// statement. Else followed by If therefore parses a nested IfStatement, which gives
        /// else-if chains.
        /// </summary>
        private IEnumerable<Result<IfStatement>> ParseIfStatement()
        {
            var initial = Index;

            Expression cond;

            var body = new Result<BlockStatement>();
            // Stays empty when there is no Else, and the IfStatement receives it that way.
            var elseBody = new Result<Statement>();

            {
                if (Tokens[Index].TokenType != TokenType.If)
                {
                    ErrorTokenMismatch(TokenType.If, Tokens[Index], Index);
                    yield return null;
                }
                Index++;

                cond = CallImmediate(ParseExpression());
                if (cond == null)
                {
                    Index = initial;
                    yield return null;
                }

                // Then is skipped if present; EndStatement is required either way.
                if(Tokens[Index].TokenType == TokenType.Then)
                {
                    Index++;
                }

                if (Tokens[Index].TokenType != TokenType.EndStatement)
                {
                    ErrorTokenMismatch(TokenType.EndStatement, Tokens[Index], Index);
                    Index = initial;
                    yield return null;
                }

                Index++;

                yield return Call<IfStatement, BlockStatement>(ParseBlockStatement(), body);

                // Else is looked for only right after the EndBlock of the then block.
                if(Tokens[Index].TokenType == TokenType.Else)
                {
                    Index++;
                    if(Tokens[Index].TokenType == TokenType.EndStatement)
                    {
                        Index++;
                        var elseBlock = new Result<BlockStatement>();
                        yield return Call<IfStatement, BlockStatement>(ParseBlockStatement(), elseBlock);
                        elseBody = (BlockStatement)elseBlock;
                    }
                    else
                    {
                        // The single-statement form writes straight into elseBody, while the block
                        // form above copies its block into elseBody.
                        yield return Call<IfStatement, Statement>(ParseStatement(), elseBody);
                        if((Statement)elseBody == null)
                        {
                            Index = initial;
                            yield return null;
                        }
                    }
                    
                }

                yield return new IfStatement(cond, body, elseBody);
            }
        }
        
        /// <summary>
        /// Parses an identifier, a parenthesised list of distinct identifier parameters,
        /// EndStatement and a block. ParseStatement tries it first for keyword-less top-level
        /// statements. Any failure restores Index so the same tokens can be reparsed as an
        /// expression statement: f(x) followed by EndStatement with no StartBlock next fails at the
        /// block and becomes a call.
        /// </summary>
        private IEnumerable<Result<FunctionDeclaration>> ParseFunctionDeclaration()
        {
            var initial = Index;

            string functionName = null;
            var arguments = new List<Identifier>();

            // Names seen so far, used only to reject a repeated parameter such as the second a in
            // f(a, a).
            var argumentNames = new HashSet<string>();

            string argName = null;
            var body = new Result<BlockStatement>();

            {
                if(Tokens[Index].TokenType != TokenType.Identifier)
                {
                    ErrorTokenMismatch(TokenType.Identifier, Tokens[Index], Index);
                    yield return null;
                }
                // The identifier check above guarantees the token can be cast here.
                functionName = ((IdentifierToken)Tokens[Index]).Value;
                Index++;

                if(Tokens[Index].TokenType != TokenType.StartGroup)
                {
                    ErrorTokenMismatch(TokenType.StartGroup, Tokens[Index], Index);
                    Index = initial;
                    yield return null;
                }

                Index++;

                // Empty parentheses skip the loop and give a function with no parameters.
                while(Tokens[Index].TokenType != TokenType.EndGroup)
                {
                    if (Tokens[Index].TokenType != TokenType.Identifier)
                    {
                        ErrorTokenMismatch(TokenType.Identifier, Tokens[Index], Index);
                        Index = initial;
                        yield return null;
                    }


                    argName = ((IdentifierToken)Tokens[Index]).Value;

                    if (argumentNames.Contains(argName))
                    {
                        Error("Identifiers list must be unique on a function declaration", Index);
                        Index = initial;
                        yield return null;
                    }

                    argumentNames.Add(argName);
                    arguments.Add(new Identifier(argName));

                    Index++;

                    // After a separator another parameter must follow, so f(a,) fails just below.
                    if (Tokens[Index].TokenType == TokenType.EndArgument)
                    {
                        Index++;

                        if (Tokens[Index].TokenType == TokenType.EndGroup)
                        {
                            ErrorTokenMismatch(TokenType.Identifier, Tokens[Index], Index);
                            Index = initial;
                            yield return null;
                        }
                    }
                    else if(Tokens[Index].TokenType != TokenType.EndGroup)
                    {
                        // Two parameters with no EndArgument between them, as in f(a b), land
                        // here.
                        ErrorTokenMismatch(TokenType.EndGroup, Tokens[Index], Index);
                        Index = initial;
                        yield return null;
                    }
                }
                // Consumes the EndGroup that ended the loop.
                Index++;

                if (Tokens[Index].TokenType != TokenType.EndStatement)
                {
                    ErrorTokenMismatch(TokenType.EndStatement, Tokens[Index], Index);
                    Index = initial;
                    yield return null;
                }
                Index++;

                yield return Call<FunctionDeclaration, BlockStatement>(ParseBlockStatement(), body);
                // A failed body resets to the function name, so ParseStatement can reread the
                // tokens as an expression statement.
                if ((BlockStatement)body == null)
                {
                    Index = initial;
                    yield return null;
                }

                yield return new FunctionDeclaration(new Identifier(functionName), arguments, body);
            }
        }

        /// <summary>
        /// Nested form: function declarations are refused and return is allowed.
        /// </summary>
        private IEnumerable<Result<Statement>> ParseStatement() => ParseStatement(false, true);

        /// <summary>
        /// Dispatches on the current token. Keywords go to their own rules. Any other token is
        /// tried as a function declaration when functionAllowed is set, and then as an expression
        /// statement.
        /// </summary>
        private IEnumerable<Result<Statement>> ParseStatement(bool functionAllowed, bool returnAllowed)
        {
            switch (Tokens[Index].TokenType)
            {
                case TokenType.For:
                    // The loop and if rules are generators and are handed on through the base's
                    // Return; the plain rules below are called directly and their node is yielded.
                    yield return Return(ParseForStatement());
                    break;
                case TokenType.While:
                    yield return Return<Statement, WhileStatement>(ParseWhileStatement());
                    break;
                case TokenType.Repeat:
                    yield return Return<Statement, RepeatStatement>(ParseRepeatStatement());
                    break;
                case TokenType.Return:
                    // This is false only for ParseTree's top level, so a top-level return records
                    // an error and yields null.
                    if (!returnAllowed)
                    {
                        Error("Return statement is not allowed", Index);
                        yield return null;
                    }

                    yield return ParseReturnStatement();
                    break;
                case TokenType.Print:
                    yield return ParsePrintStatement();
                    break;
                case TokenType.Swap:
                    yield return ParseSwapStatement();
                    break;
                case TokenType.If:
                    yield return Return<Statement, IfStatement>(ParseIfStatement());
                    break;
                default:

                    // Only the top level reaches this with functionAllowed true.
                    if (functionAllowed)
                    {
                        var func = new Result<FunctionDeclaration>();
                        yield return Call<Statement, FunctionDeclaration>(ParseFunctionDeclaration(), func);
                        // A parsed declaration ends this statement. Otherwise Index is back at the
                        // start, and the expression rule below reads the same tokens.
                        if ((FunctionDeclaration)func != null)
                        {
                            yield return (FunctionDeclaration)func;
                        }
                    }

                    yield return ParseExpressionStatement();
                    break;
            }
        }
        #endregion

        #region "Expressions"

        /// <summary>
        /// Consumes one token and returns a constant node for float, integer, Infinity, Nil or
        /// EmptySet tokens. Any other token leaves Index unmoved, records a mismatch and returns
        /// null, which ParseSimpleExpression takes as the signal to try the next kind.
        /// </summary>
        private Constant ParseConstant()
        {
            var token = Tokens[Index];

            switch (token.TokenType)
            {
                case TokenType.ConstantDouble:
                    Index++;
                    return new ConstantFloat(((FloatToken)token).Value);
                case TokenType.ConstantInteger:
                    Index++;
                    return new ConstantInteger(((IntegerToken)token).Value);
                case TokenType.Infinity:
                    Index++;
                    return new ConstantInfinity();
                case TokenType.Nil:
                    Index++;
                    return new ConstantNil();
                case TokenType.EmptySet:
                    Index++;
                    return new ConstantEmptySet();
                case TokenType.MemberAccessor:
                case TokenType.Return:
                default:
                    break;
            }

            ErrorTokenMismatch(new TokenType[] {

                TokenType.ConstantDouble,
                TokenType.ConstantInteger,
                TokenType.Infinity,
                TokenType.Nil
            
            }, Tokens[Index], Index);
            return null;
        }

        /// <summary>
        /// Parses an expression wrapped in a matching pair and records the pair in GroupType:
        /// StartGroup with EndGroup, StartFloor with EndFloor, or StartCeiling with EndCeiling. A
        /// mismatched closer, such as StartFloor closed by EndCeiling, fails at the end check.
        /// </summary>
        private IEnumerable<Result<GroupExpression>> ParseGroupExpression()
        {
            var initial = Index;

            GroupType type;

            TokenType end;

            // Chooses both the group kind and the only closing token that may end it.
            switch (Tokens[Index].TokenType)
            {
                case TokenType.StartGroup:
                    type = GroupType.Group;
                    end = TokenType.EndGroup;
                    break;
                case TokenType.StartFloor:
                    type = GroupType.Floor;
                    end = TokenType.EndFloor;
                    break;
                case TokenType.StartCeiling:
                    type = GroupType.Ceiling;
                    end = TokenType.EndCeiling;
                    break;
                default:
                    ErrorTokenMismatch(new TokenType[] {
                            TokenType.StartGroup,
                            TokenType.StartCeiling,
                            TokenType.StartFloor
                        }, Tokens[Index], Index);
                    yield return null;
                    // The yield break is needed because type and end have no value on this path
                    // and the code below reads them.
                    yield break;
            }
            Index++;

            var expr = new Result<Expression>();
            yield return Call<GroupExpression, Expression>(ParseExpression(), expr);

            // The inner expression is required, so empty parentheses fail here.
            if((Expression)expr == null)
            {
                Error("Empty group expression found", Index);
                Index = initial;
                yield return null;
            }

            // The closer must be the one chosen by the opening token.
            if(Tokens[Index].TokenType != end)
            {
                ErrorTokenMismatch(end, Tokens[Index], Index);
                Index = initial;
                yield return null;
            }
            Index++;

            yield return new GroupExpression(type, expr);
        }

        /// <summary>
        /// Parses StartIndexer, expressions separated by EndArgument, and EndIndexer into an
        /// ArrayInitializationExpression. StartIndexer directly followed by EndIndexer gives an
        /// empty array. A separator directly before EndIndexer is rejected.
        /// </summary>
        private IEnumerable<Result<ArrayInitializationExpression>> ParseArrayInitializationExpression()
        {
            var initial = Index;

            var result = new ArrayInitializationExpression();

            // Failing here consumes nothing, so ParseSimpleExpression can go on to the set and
            // group rules at the same token.
            if (Tokens[Index].TokenType != TokenType.StartIndexer)
            {
                ErrorTokenMismatch(TokenType.StartIndexer, Tokens[Index], Index);
                yield return null;
            }
            Index++;

            while (true)
            {
                if(Tokens[Index].TokenType == TokenType.EndIndexer)
                {
                    Index++;
                    break;
                }

                var val = new Result<Expression>();
                // Each element is a full expression, so elements may contain operators and nested
                // initializers.
                yield return Call<ArrayInitializationExpression, Expression>(ParseExpression(), val);
                if ((Expression)val == null)
                {
                    Index = initial;
                    ErrorExpressionExpected(Tokens[Index], Index);
                    yield return null;
                }

                result.Values.Add(val);

                if (Tokens[Index].TokenType == TokenType.EndArgument)
                {
                    Index++;

                    // A trailing separator before the closer is reported as a missing expression,
                    // and the rule rewinds to its opening bracket.
                    if (Tokens[Index].TokenType == TokenType.EndIndexer)
                    {
                        Index = initial;
                        ErrorExpressionExpected(Tokens[Index], Index);
                        yield return null;
                    }
                }
            }

            yield return result;
        }

        /// <summary>
        /// Same shape as the array initializer, but bracketed by StartSet and EndSet and building a
        /// SetInitializationExpression; an empty pair gives an empty set expression.
        /// </summary>
        private IEnumerable<Result<SetInitializationExpression>> ParseSetInitializationExpression()
        {
            var initial = Index;

            var result = new SetInitializationExpression();

            if (Tokens[Index].TokenType != TokenType.StartSet)
            {
                ErrorTokenMismatch(TokenType.StartSet, Tokens[Index], Index);
                yield return null;
            }
            Index++;

            while (true)
            {
                if (Tokens[Index].TokenType == TokenType.EndSet)
                {
                    Index++;
                    break;
                }

                var val = new Result<Expression>();
                yield return Call<SetInitializationExpression, Expression>(ParseExpression(), val);
                if ((Expression)val == null)
                {
                    Index = initial;
                    ErrorExpressionExpected(Tokens[Index], Index);
                    yield return null;
                }

                result.Values.Add(val);

                if (Tokens[Index].TokenType == TokenType.EndArgument)
                {
                    Index++;

                    if (Tokens[Index].TokenType == TokenType.EndSet)
                    {
                        Index = initial;
                        ErrorExpressionExpected(Tokens[Index], Index);
                        yield return null;
                    }
                }
            }

            yield return result;
        }

        /// <summary>
        /// Parses the bracket that follows an already parsed expression: StartIndexer, an index
        /// expression, optionally Range and a second expression, then EndIndexer. One expression
        /// gives an ArrayExpression over array. Two give an ArrayRangeExpression from Start to End
        /// over array.
        /// </summary>
        private IEnumerable<Result<Expression>> ParseArrayExpression(Expression array)
        {
            var initial = Index;

            if(Tokens[Index].TokenType != TokenType.StartIndexer)
            {
                ErrorTokenMismatch(TokenType.StartIndexer, Tokens[Index], Index);
                yield return null;
            }
            Index++;

            var f = new Result<Expression>();
            var s = new Result<Expression>();
            Expression range = null;
            // For a[i Range j], f receives i here and s later receives j.
            yield return Call<Expression, Expression>(ParseExpression(), f);

            if ((Expression)f == null)
            {
                Index = initial;
                yield return null;
            }

            if(Tokens[Index].TokenType == TokenType.Range)
            {
                Index++;
                yield return Call<Expression, Expression>(ParseExpression(), s);
                if ((Expression)s == null)
                {
                    Index = initial;
                    yield return null;
                }

                // The range node is built before the closing bracket is checked, and it is
                // discarded if the bracket is missing.
                range = new ArrayRangeExpression()
                {
                    Start = f,
                    End = s,
                    Array = array
                };
            }

            if(Tokens[Index].TokenType == TokenType.EndIndexer)
            {
                Index++;

                // range is set only when the Range branch ran, and that decides which node is
                // returned.
                if(range != null)
                    yield return range;
                else
                    yield return new ArrayExpression()
                    {
                        Array = array,
                        Index = f
                    };

                // Ends the generator after the result so the error branch cannot follow.
                yield break;
            }
            else
            {
                // Any other token after the index, such as a separator, is reported as a mismatch
                // naming both the closer and Range.
                ErrorTokenMismatch(new TokenType[]{ TokenType.EndIndexer, TokenType.Range }, Tokens[Index], Index);
                Index = initial;
                yield return null;
            }



        }

        /// <summary>
        /// Parses an identifier followed by any chain of member accesses, index brackets and call
        /// argument lists, building left to right so that each step wraps the tree so far. The
        /// allow flags say which token may come next: after an identifier, a dot, a bracket or a
        /// parenthesis; after a dot, only an identifier. For a . b StartIndexer 2 EndIndexer, the
        /// result is an ArrayExpression over MemberAccessor(a, b) with index 2.
        /// </summary>
        private IEnumerable<Result<Expression>> ParseVariableExpression()
        {
            var initial = Index;
            Expression fullTree = null;
            Token curr;

            // At the start only an identifier is accepted.
            bool allowIdentifier = true;
            bool allowMemberAccess = false;
            bool allowOpenArray = false;
            bool allowFunctionArgs = false;
            // Cleared by any call in the chain and never set again, so f(x).y and f(x)[0] are not
            // assignable, while a.b[i] is.
            bool leftAssignable = true;

            while (true)
            {
                curr = Tokens[Index];
                if(allowIdentifier && curr.TokenType == TokenType.Identifier)
                {
                    var iden = new Identifier(((IdentifierToken)curr).Value);
                    Index++;

                    // A second identifier is reachable only right after a dot, where fullTree is a
                    // MemberAccessor waiting for its member.
                    if(fullTree == null)
                    {
                        fullTree = iden;
                    }
                    else if(fullTree is MemberAccessor) 
                        ((MemberAccessor)fullTree).Member = iden;

                    allowIdentifier = false;
                    allowOpenArray = true;
                    allowMemberAccess = true;
                    allowFunctionArgs = true;
                    continue;
                }
                else if(allowMemberAccess && curr.TokenType == TokenType.MemberAccessor)
                {
                    Index++;
                    // The accessor wraps the tree so far as its object; its member is filled in
                    // when the next identifier arrives.
                    fullTree = new MemberAccessor() { Object = fullTree };
                    allowIdentifier = true;
                    allowMemberAccess = false;
                    allowOpenArray = false;
                    allowFunctionArgs = false;
                    continue;
                }
                else if(allowOpenArray && curr.TokenType == TokenType.StartIndexer)
                {
                    var res = new Result<Expression>();
                    // The whole chain so far is passed in as the expression being indexed.
                    yield return Call<Expression, Expression>(ParseArrayExpression(fullTree), res);
                    if ((Expression)res == null)
                    {
                        Index = initial;
                        yield return null;
                    }

                    fullTree = res;
                    // allowOpenArray stays true from before, so a[1][2] chains two index steps.
                    allowMemberAccess = true;
                    allowIdentifier = false;
                    allowFunctionArgs = true;

                    continue;
                }
                else if(allowFunctionArgs && curr.TokenType == TokenType.StartGroup)
                {
                    leftAssignable = false;
                    // The call node collects its arguments first and only receives its callee once
                    // EndGroup is reached.
                    var function = new CallExpression();
                    Index++;
                    while (true)
                    {
                        curr = Tokens[Index];
                        if(curr.TokenType == TokenType.EndGroup)
                        {
                            Index++;
                            function.Function = fullTree;
                            fullTree = function;
                            allowIdentifier = false;
                            allowMemberAccess = true;
                            allowOpenArray = true;
                            break;
                        }
                        
                        var arg = new Result<Expression>();
                        // Each argument is a full expression parsed in its own frame, with its own
                        // Index restore.
                        yield return Call<Expression, Expression>(ParseExpression(), arg);
                        if((Expression)arg == null)
                        {
                            Index = initial;
                            yield return null;
                        }

                        curr = Tokens[Index];
                        // A separator must be followed by another argument, so f(a,) fails;
                        // without a separator the list must close.
                        if(curr.TokenType == TokenType.EndArgument)
                        {
                            Index++;
                            if(Tokens[Index].TokenType == TokenType.EndGroup)
                            {
                                ErrorExpressionExpected(Tokens[Index], Index);
                                Index = initial;
                                yield return null;
                            }
                        }
                        else if(curr.TokenType != TokenType.EndGroup)
                        {
                            ErrorTokenMismatch(TokenType.EndGroup, Tokens[Index], Index);
                            Index = initial;
                            yield return null;
                        }

                        function.Arguments.Add(arg);

                    }
                    continue;
                }
                else
                {
                    // After a '.' the chain still waits for its member name.
                    if(fullTree == null || allowIdentifier)
                    {
                        // Builds the expected-token list from the flags that are still set. Both
                        // an empty chain and a chain that ends after a dot have only
                        // allowIdentifier set, so both report Identifier.
                        var expectedTokens = new List<TokenType>();

                        if (allowOpenArray)
                            expectedTokens.Add(TokenType.StartIndexer);
                        if (allowFunctionArgs)
                            expectedTokens.Add(TokenType.StartGroup);
                        if(allowIdentifier)
                            expectedTokens.Add(TokenType.Identifier);
                        if (allowMemberAccess)
                            expectedTokens.Add(TokenType.MemberAccessor);

                        ErrorTokenMismatch(expectedTokens.ToArray(), Tokens[Index], Index);
                        Index = initial;
                        yield return null;
                    }
                    else
                    {
                        // Any token that cannot extend the chain ends it, and the assignable flag
                        // is stamped on the finished root only.
                        fullTree.IsLeftAssignable = leftAssignable;
                        yield return fullTree;
                    }
                }
                // Reached only from the final else, since every other branch continues the loop.
                break;
            }
        }

        /// <summary>
        /// Tries a constant, an array initializer, a set initializer, a group and a variable chain,
        /// in that order, and returns the first one that succeeds. Each failed attempt leaves Index
        /// where it started, so the next attempt reads the same token. When all of them fail it
        /// yields null, and ParseError holds the message from the last attempt.
        /// </summary>
        private IEnumerable<Result<Expression>> ParseSimpleExpression()
        {
            var initial = Index;
            Result<Expression> expression;

            // ParseConstant is a plain method, so it is called directly, and its node is converted
            // to the Result holder by the assignment.
            expression = ParseConstant();

            if ((Expression)expression != null)
            {
                yield return expression;
            }

            var arrayInit = new Result<ArrayInitializationExpression>();
            yield return Call<Expression, ArrayInitializationExpression>(ParseArrayInitializationExpression(), arrayInit);
            
            if ((ArrayInitializationExpression)arrayInit != null)
            {
                yield return (ArrayInitializationExpression)arrayInit;
            }

            var setInit = new Result<SetInitializationExpression>();
            yield return Call<Expression, SetInitializationExpression>(ParseSetInitializationExpression(), setInit);

            if ((SetInitializationExpression)setInit != null)
            {
                yield return (SetInitializationExpression)setInit;
            }

            var groupExpr = new Result<GroupExpression>();
            yield return Call<Expression, GroupExpression>(ParseGroupExpression(), groupExpr);

            if((GroupExpression)groupExpr != null)
            {
                yield return (GroupExpression)groupExpr;
            }

            // expression is reused as the holder for the variable chain.
            yield return Call<Expression, Expression>(ParseVariableExpression(), expression);
            if ((Expression)expression != null)
            {
                yield return expression;
            }

            yield return null;
        }

        /// <summary>
        /// Parses alternating operands and binary operators, using an operand stack exprs and an
        /// operator stack ops. Before an operator is pushed, stacked operators of equal or higher
        /// priority are folded into BinaryExpression nodes, which makes operators left associative.
        /// Assign is pushed without folding, which makes it right associative. The first token that
        /// is not a binary operator ends the expression: all pending operators are folded, and the
        /// single remaining tree is returned.
        /// </summary>
        private IEnumerable<Result<Expression>> ParseExpression() 
        {
            var initial = Index;

            var exprs = new List<Expression>();
            var ops = new List<BinaryOperator>();

            // The flags alternate, so exprs holds exactly one more item than ops whenever an
            // operator token is examined.
            bool requestExpression = true;
            bool requestOperator = false;

            while (true)
            {
                var curr = Tokens[Index];

                if(requestExpression)
                {
                    var expr = new Result<Expression>();
                    // A prefix Minus or LogicalNot binds only to the next simple expression, so
                    // Minus a Plus b gives (Opposite a) Plus b. Two prefixes in a row are not
                    // accepted, because ParseSimpleExpression does not read a prefix.
                    if(curr.TokenType == TokenType.LogicalNot || curr.TokenType == TokenType.Minus)
                    {
                        var uop = UnaryOperator.LogicalNot;
                        switch (curr.TokenType)
                        {
                            case TokenType.Minus:
                                uop = UnaryOperator.Opposite;
                                break;
                            case TokenType.LogicalNot:
                                uop = UnaryOperator.LogicalNot;
                                break;
                        }

                        Index++;
                        yield return Call<Expression, Expression>(ParseSimpleExpression(), expr);
                        if((Expression)expr == null)
                        {
                            // A failed operand fails the whole expression, even after some
                            // operators were read, and rewinds to its first token.
                            Index = initial;
                            yield return null;
                        }

                        expr = new UnaryExpression()
                        {
                            Operator = uop,
                            Argument = expr
                        };

                        // The unary node counts as one operand, exactly like a simple expression.
                        exprs.Add(expr);
                        requestExpression = false;
                        requestOperator = true;
                        continue;
                    }
                    else
                    {
                        yield return Call<Expression, Expression>(ParseSimpleExpression(), expr);
                        if((Expression)expr == null)
                        {
                            Index = initial;
                            yield return null;
                        }
                    }

                    exprs.Add(expr);
                    requestExpression = false;
                    requestOperator = true;
                    continue;
                }
                else if(requestOperator)
                {
                    var op = AstParserHelper.GetBinaryOperator(curr.TokenType);
                    // -1 marks a token that ends the expression; it is only compared when op has a
                    // value.
                    int priority = op.HasValue ?
                                  AstParserHelper.GetOperatorPriority(op.Value)
                                  : -1;

                    // The operand just pushed becomes the left side of this assignment, so it must
                    // be assignable; a chain with a call, such as f(x) Assignment 1, fails here.
                    if(op.HasValue && op.Value == BinaryOperator.Assign)
                    {
                        if(exprs[exprs.Count - 1].IsLeftAssignable == false)
                        {
                            Error("Left expression of assignment must be assignable", Index);
                            Index = initial;
                            yield return null;
                        }
                    }

                    // Folds the top two operands under the top operator while that operator's
                    // priority is at least the new one's. For a Minus b Minus c, the second Minus
                    // folds a Minus b first, giving (a Minus b) Minus c. With no operator
                    // everything folds; with Assign nothing folds, so a Assignment b Assignment c
                    // becomes a Assignment (b Assignment c).
                    while(ops.Count != 0)
                    {
                        var binExpr = new BinaryExpression();
                        var binOp = ops[ops.Count - 1];
                        var binPriority = AstParserHelper.GetOperatorPriority(binOp);

                        if ((binPriority >= priority && op.HasValue && op.Value != BinaryOperator.Assign) || !op.HasValue)
                        {
                            binExpr.Operator = binOp;
                            binExpr.Right = exprs[exprs.Count - 1];
                            binExpr.Left = exprs[exprs.Count - 2];

                            exprs.RemoveAt(exprs.Count - 1);
                            // Two operands become one node, which keeps exprs one longer than ops.
                            exprs[exprs.Count - 1] = binExpr;

                            ops.RemoveAt(ops.Count - 1);
                            continue;
                        }

                        break;
                    }

                    if(op.HasValue)
                    {
                        ops.Add(op.Value);
                        requestOperator = false;
                        requestExpression = true;
                        // Only operator tokens are consumed here. The ending token, such as
                        // EndStatement or To, stays at Index for the caller.
                        Index++;
                        continue;
                    }

                    // After a full fold one tree remains, and it is returned without consuming the
                    // ending token.
                    if (exprs.Count == 1)
                    {
                        yield return exprs[0];
                        yield break;
                    }
                    else
                    {
                        ErrorTokenMismatch(new TokenType[] { 
                            TokenType.Assignment,
                            TokenType.Different,
                            TokenType.Div,
                            TokenType.Greater,
                            TokenType.GreaterEqual,
                            TokenType.Less,
                            TokenType.LessEqual,
                            TokenType.LogicalAnd,
                            TokenType.LogicalOr,
                            TokenType.Minus,
                            TokenType.Mult,
                            TokenType.Plus,
                            TokenType.Remainder,
                            TokenType.Union,
                            TokenType.Intersection,
                            TokenType.ElementOf,
                            TokenType.NotElementOf,
                            TokenType.SetMinus,
                            TokenType.SubsetOf,
                            TokenType.SubsetOfEqual,
                            TokenType.SupersetOf,
                            TokenType.SupersetOfEqual,
                            }, Tokens[Index], Index);

                        Index = initial;
                        yield return null;
                        yield break;
                    }
                }
            }
        }

        #endregion

        #region "Error"

        /// <summary>
        /// Builds a message listing each expected token in brackets, followed by the found token
        /// type and its position. The position is an index into Tokens, not a character offset. The
        /// array needs at least one entry, because the last entry is read outside the loop; for
        /// EndIndexer and Range the message starts Expecting one of [[EndIndexer] [Range]].
        /// </summary>
        void ErrorTokenMismatch(TokenType[] expected, Token found, int index)
        {
            string exStr = "Expecting one of [";
            for (var i = 0; i < expected.Length - 1; i++)
                exStr += "[" + expected[i] + "] ";
            exStr += "[" + expected[expected.Length - 1] + "]]";

            ParseError = new InvalidDataException(exStr + ", Found [" + found.TokenType + "], At Index " + index);
        }

        /// <summary>
        /// Single-token form of the mismatch message; like every helper here it replaces any
        /// earlier ParseError.
        /// </summary>
        void ErrorTokenMismatch(TokenType expected, Token found, int index)
        {
            ParseError = new InvalidDataException("Expecting [" + expected + "], Found [" + found.TokenType + "], At Index " + index);
        }

        /// <summary>
        /// Free-text failure. Callers pass either the construct's saved start or the current Index,
        /// so the reported position depends on the caller.
        /// </summary>
        void Error(string str, int index)
        {
            ParseError = new InvalidDataException("Error[ "+str+" ] At Index " + index);
        }

        /// <summary>
        /// Used where an operand or a statement was required but the rule beneath returned null.
        /// </summary>
        void ErrorExpressionExpected(Token found, int index)
        {
            ParseError = new InvalidDataException("Expecting {Expression}, Found [" + found.TokenType + "] At Index " + index);
        }

        #endregion
    }
}
