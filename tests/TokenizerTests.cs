/*
 * Checks the token stream that Tokenizer produces, including how indentation becomes block tokens,
 * and that an unclosed parenthesis is rejected.
 */
using System.IO;
using System.Linq;
using PseudoInterpreter.Tokenizer;
using Xunit;
using static PseudoInterpreter.Tokenizer.TokenType;

namespace PseudoInterpreter.Tests
{
    public class TokenizerTests
    {
        static TokenType[] Tokenize(string code) =>
            new Tokenizer.Tokenizer(new StringReader(code)).Tokenize().Select(t => t.TokenType).ToArray();

        /// <summary>
        /// A function with a for each loop, called on a set literal; ParserTests parses it too.
        /// </summary>
        internal const string SumProgram = """
            sum(s)
                t := 0
                for each x ∈ s
                    t := t + x
                return t
            print sum({1, 2})
            """;

        [Fact]
        public void IndentationBecomesBlocks()
        {
            // Each line ends in EndStatement, and a deeper indent puts StartBlock before the next
            // line's tokens. Each level dropped gives one EndBlock, so the dedent to return closes
            // the loop body and the dedent to print closes the function body. Commas in the set
            // literal become EndArgument.
            Assert.Equal(new[] {
                Identifier, StartGroup, Identifier, EndGroup, EndStatement,
                StartBlock, Identifier, Assignment, ConstantInteger, EndStatement,
                For, Each, Identifier, ElementOf, Identifier, EndStatement,
                StartBlock, Identifier, Assignment, Identifier, Plus, Identifier, EndStatement,
                EndBlock, Return, Identifier, EndStatement,
                EndBlock, Print, Identifier, StartGroup, StartSet, ConstantInteger, EndArgument, ConstantInteger, EndSet, EndGroup, EndStatement,
                EndInput }, Tokenize(SumProgram));
        }

        [Fact]
        public void UnmatchedParenthesisIsAnError()
        {
            var error = Assert.Throws<InvalidDataException>(() => Tokenize("print (1 + 2"));
            Assert.Equal("Unmatched '(' found on line 0, column 12", error.Message);
        }
    }
}
