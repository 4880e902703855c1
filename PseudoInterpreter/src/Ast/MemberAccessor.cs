/*
 * Expression node for accessing a member, named by an Identifier, on an object expression.
 */
namespace PseudoInterpreter.Ast
{
    public sealed class MemberAccessor : Expression
    {
        public Expression Object;
        public Identifier Member;

        public MemberAccessor()
            : base(NodeType.MemberAccessor)
        {
        }
    }
}
