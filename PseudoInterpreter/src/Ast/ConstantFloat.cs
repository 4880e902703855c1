/*
 * Constant node holding a double value, which the parameterless constructor leaves at 0.0.
 */
namespace PseudoInterpreter.Ast
{
    public sealed class ConstantFloat : Constant
    {
        public double Value;

        public ConstantFloat()
            : base(NodeType.ConstantFloat)
        {
        }

        public ConstantFloat(double value) : this()
        {
            Value = value;
        }
    }
}
