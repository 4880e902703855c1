/*
 * Runs small pseudocode programs end to end through AstParser and AstInterpreter and compares all
 * printed text with an expected string. Every test goes through Run, which collects output into a
 * string the way MainWindow sends it to its text box, but lets exceptions reach the test instead
 * of catching them. In the expected strings each print ends in a newline and comparisons print 1
 * or 0.
 */
using System;
using System.IO;
using PseudoInterpreter.Ast;
using PseudoInterpreter.Interpreter;
using PseudoInterpreter.UI;
using Xunit;

namespace PseudoInterpreter.Tests
{
    public class InterpreterTests
    {
        /// <summary>
        /// Parses and runs a program with InterpreterEnvironment joined as MainWindow joins it.
        /// </summary>
        static string Run(string code)
        {
            var output = "";
            var interpreter = new AstInterpreter(new AstParser(new StringReader(code)).ParseTree());
            // The lambda appends each chunk of output to the captured local, so output holds the
            // full run when Interpret returns.
            new InterpreterEnvironment(text => output += text).Join(interpreter);
            interpreter.Interpret();
            return output;
        }

        [Fact]
        public void Recursion()
        {
            const string code = """
                fact(n)
                    if n <= 1
                        return 1
                    return n * fact(n - 1)
                twice(k)
                    s := k + k
                    return s
                k := 1
                s := 0
                print fact(25)
                print twice(4)
                print s
                """;
            // 25! has 26 digits, more than a long holds, so integers must not overflow; the final
            // 0 shows that s assigned inside twice stays local to the call.
            Assert.Equal("15511210043330985984000000\n8\n0\n", Run(code));
        }

        [Fact]
        public void IntegerAndFloatArithmetic()
        {
            const string code = """
                print 7 / 2
                print -7 % 2
                print 7.0 / 2
                print 1 + 0.5
                print 1 / 0
                print ⌈7.0 / 2⌉
                print ⌊-3.5⌋
                print 5.5 % 0
                """;
            // Two integers give a truncated quotient (7 / 2 is 3) and a remainder with the
            // dividend's sign (-1); a float operand makes the result a float, while division by
            // zero prints Infinity and a float remainder by zero prints NaN instead of throwing.
            Assert.Equal("3\n-1\n3.5\n1.5\nInfinity\n4\n-4\nNaN\n", Run(code));
        }

        [Fact]
        public void ArraysAndSlices()
        {
            const string code = """
                a := [3, 1, 2]
                a[5] := 9
                print a
                print a.length
                print a[2..3]
                print a[4..∞]
                """;
            // Assigning a[5] in a three-element array grows it to length 5 and fills index 4 with
            // Undefined; slices take 1-based inclusive bounds, and ∞ runs to the end.
            Assert.Equal("[ 3, 1, 2, Undefined, 9 ]\n5\n[ 1, 2 ]\n[ Undefined, 9 ]\n", Run(code));
        }

        [Fact]
        public void Sets()
        {
            const string code = """
                s := {1, 2, 2} ∪ {3}
                print s
                print s ∩ {2, 3, 4}
                print s \ {1}
                print 2 ∈ s
                print 5 ∉ s
                print {1} ⊂ s
                """;
            Assert.Equal("{ 1, 2, 3 }\n{ 2, 3 }\n{ 2, 3 }\n1\n1\n1\n", Run(code));
        }

        [Fact]
        public void ArrayOnTheLeftOfASetRelation()
        {
            const string code = """
                print [1, 2] ⊆ {1, 2, 3}
                print [1, 2, 3] ⊃ {1}
                print [1, 2] ⊂ {1, 2}
                print [1, 2] ⊇ {3}
                """;
            // An array on the left is compared as the set of its elements; ⊂ is proper, so [1, 2]
            // ⊂ {1, 2} is 0.
            Assert.Equal("1\n1\n0\n0\n", Run(code));
        }

        [Fact]
        public void Objects()
        {
            const string code = """
                p.x := 1
                p.y := [p.x, 2]
                print p
                """;
            Assert.Equal("{: \"x\": 1, \"y\": [ 1, 2 ] :}\n", Run(code));
        }

        [Fact]
        public void LoopsAndSwap()
        {
            const string code = """
                for i := 1 to 3
                    print i
                for i := 2 downto 1
                    print i
                k := 0
                while k < 3
                    k := k + 1
                repeat
                    k := k - 2
                until k < 0
                print k
                for each x ∈ [7, 7, 8]
                    print x
                a := [1, 2]
                swap a[1] <-> a[2]
                print a
                """;
            // repeat runs its body before testing, taking k from 3 to 1 to -1, and for each over
            // [7, 7, 8] visits 7 only once.
            Assert.Equal("1\n2\n3\n2\n1\n-1\n7\n8\n[ 2, 1 ]\n", Run(code));
        }

        [Fact]
        public void BuiltIns()
        {
            const string code = """
                print min(3, 1, 2)
                print max(3, 1.5, 2)
                dump([2.5, nil])
                print time() > 0
                """;
            Assert.Equal("1\n3\n[Array(2): { 1: [Float: 2.5] }, { 2: [Nil] }{ length: [Integer: 2] } ]\n1\n", Run(code));
        }

        [Fact]
        public void ArrayIndexZeroIsAnError()
        {
            var error = Assert.Throws<InvalidOperationException>(() => Run("a := [1]\nprint a[0]"));
            Assert.Equal("Array indexes begins at 1", error.Message);
        }
    }
}
