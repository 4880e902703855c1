/*
 * Field-less constant node distinguished only by its ConstantInfinity node type.
 */
namespace PseudoInterpreter.Ast
{
    public sealed class ConstantInfinity : Constant
    {
        public ConstantInfinity()
            : base(NodeType.ConstantInfinity)
        {
        }
    }
}
