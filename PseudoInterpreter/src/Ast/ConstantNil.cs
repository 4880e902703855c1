/*
 * Field-less constant node distinguished only by its ConstantNil node type.
 */
namespace PseudoInterpreter.Ast
{
    public sealed class ConstantNil : Constant
    {
        public ConstantNil()
            : base(NodeType.ConstantNil)
        {
        }
    }
}
