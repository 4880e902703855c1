/*
 * Constant node holding a BigInteger, so integer literals are not limited to 64 bits; the default
 * value is zero.
 */
using System.Numerics;

namespace PseudoInterpreter.Ast
{
    public sealed class ConstantInteger : Constant
    {
        public BigInteger Value;

        public ConstantInteger()
            : base(NodeType.ConstantInteger)
        {
        }

        public ConstantInteger(BigInteger value) : this()
        {
            Value = value;
        }
    }
}
