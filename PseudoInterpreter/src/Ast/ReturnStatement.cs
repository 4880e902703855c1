namespace PseudoInterpreter.Ast
{
    /// <summary>
    /// Represents a Return Statement: "return <expression>"
    /// </summary>
    public sealed class ReturnStatement : Statement
    {
        /// <summary>
        /// The argument.
        /// </summary>
        public Expression Argument;

        /// <summary>
        /// Argument is left null here; the node stays in a half-built state until it is assigned.
        /// </summary>
        public ReturnStatement()
            : base(NodeType.ReturnStatement)
        {
        }

        public ReturnStatement(Expression argument)
            : this()
        {
            Argument = argument;
        }
    }
}
