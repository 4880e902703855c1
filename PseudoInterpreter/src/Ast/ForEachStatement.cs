/*
 * Statement node for a loop that runs Body once for each item of the Iterable expression, binding
 * each item through IterationVariable.
 */
namespace PseudoInterpreter.Ast
{
    public sealed class ForEachStatement : Statement
    {
        public Expression IterationVariable, Iterable;
        public Statement Body;

        public ForEachStatement() : base(NodeType.ForEachStatement)
        {
        }
        /// <summary>
        /// Chains to the parameterless constructor so NodeType is set before the three fields are
        /// assigned.
        /// </summary>
        public ForEachStatement(Expression iterationVariable, Expression iterable, Statement body) : this()
        {
            Iterable = iterable;
            IterationVariable = iterationVariable;
            Body = body;
        }

    }
}
