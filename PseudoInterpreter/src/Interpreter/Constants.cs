/*
 * Holds shared, read-only value providers for NaN, both infinities, the integers zero and one, and
 * nil. Each is created once when the class is first used, so every caller gets the same instance.
 */
using System.Numerics;

namespace PseudoInterpreter.Interpreter
{
    public static class Constants
    {
        public static readonly Provider NaN = new SpecialConstantProvider(true, true);
        public static readonly Provider PositiveInfinity = new SpecialConstantProvider(false, true);
        public static readonly Provider NegativeInfinity = new SpecialConstantProvider(false, false);
        public static readonly IntegerConstantProvider One = new IntegerConstantProvider(BigInteger.One);
        public static readonly IntegerConstantProvider Zero = new IntegerConstantProvider(BigInteger.Zero);
        public static readonly Provider Nil = new NilConstantProvider();
    }
}
