/*
 * Field-less constant node whose ConstantEmptySet node type is its whole content.
 */
namespace PseudoInterpreter.Ast
{
    public sealed class ConstantEmptySet : Constant
    {
        public ConstantEmptySet()
            : base(NodeType.ConstantEmptySet)
        {
        }
    }
}
