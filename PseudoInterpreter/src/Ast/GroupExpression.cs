/*
 * Node wrapping one inner expression with a GroupType tag. The parameterless constructor defaults
 * the tag to GroupType.Group, while the two-argument constructor sets both fields.
 */
namespace PseudoInterpreter.Ast
{
    public sealed class GroupExpression : Expression
    {
        public Expression Expression;

        public GroupType GroupType;

        public GroupExpression()
            : base(NodeType.GroupExpression)
        {
            GroupType = GroupType.Group;
        }

        public GroupExpression(GroupType type, Expression expression)
            : this()
        {
            Expression = expression;
            GroupType = type;
        }
    }
}
