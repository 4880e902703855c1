/*
 * Checks that AstParser turns source into statement nodes in order and rejects misplaced or
 * incomplete input with InvalidDataException.
 */
using System.IO;
using System.Linq;
using PseudoInterpreter.Ast;
using Xunit;

namespace PseudoInterpreter.Tests
{
    public class ParserTests
    {
        [Fact]
        public void ParseTreeGivesTheStatements()
        {
            var program = new AstParser(new StringReader(TokenizerTests.SumProgram)).ParseTree();

            // SumProgram has two top-level statements, the function and the print; inside the
            // body, t := 0 parses as an ExpressionStatement.
            Assert.Equal(new[] { NodeType.FunctionDeclaration, NodeType.PrintStatement }, program.Body.Select(s => s.NodeType));
            var body = (BlockStatement)((FunctionDeclaration)program.Body[0]).Body;
            Assert.Equal(new[] { NodeType.ExpressionStatement, NodeType.ForEachStatement, NodeType.ReturnStatement }, body.Body.Select(s => s.NodeType));
        }

        [Fact]
        public void ParseErrorsAreReported()
        {
            var error = Assert.Throws<InvalidDataException>(() => new AstParser(new StringReader("return 1")).ParseTree());
            // The message carries the position of the offending statement, here index 0 for a
            // return outside any function.
            Assert.Equal("Error[ Return statement is not allowed ] At Index 0", error.Message);
            // A '.' with no member name after it
            Assert.Throws<InvalidDataException>(() => new AstParser(new StringReader("x := p. + 1\n")).ParseTree());
        }
    }
}
