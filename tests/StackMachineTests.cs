/*
 * Checks that StackMachine runs recursion written as iterators, where each level yields a Call for
 * the next level instead of calling it directly, so a depth of a million does not use the native
 * stack.
 */
using System.Collections.Generic;
using PseudoInterpreter.Recursive;
using Xunit;

namespace PseudoInterpreter.Tests
{
    public class StackMachineTests
    {
        static IEnumerable<Result<long>> Sum(StackMachine machine, long n)
        {
            if (n == 0)
            {
                yield return 0L;
                yield break;
            }
            var rest = new Result<long>();
            yield return machine.Call<long, long>(Sum(machine, n - 1), rest);
            yield return n + rest;
        }

        [Fact]
        public void RecursionDeeperThanTheNativeStackFinishes()
        {
            var machine = new StackMachine();
            // 1 + 2 + … + 1000000 is 1000000 × 1000001 / 2, which is 500000500000.
            Assert.Equal(500000500000L, machine.CallImmediate(Sum(machine, 1000000)));
        }
    }
}
