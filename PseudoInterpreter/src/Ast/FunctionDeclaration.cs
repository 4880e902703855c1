/*
 * Statement node declaring a named function: an Identifier name, a body statement, and an ordered
 * list of Identifier parameters created empty. The full constructor appends the given parameters
 * into that list rather than keeping the passed sequence.
 */
using System.Collections.Generic;

namespace PseudoInterpreter.Ast
{
    public sealed class FunctionDeclaration : Statement
    {
        public Identifier Name;
        public List<Identifier> Parameters;
        public Statement Body;

        public FunctionDeclaration()
            : base(NodeType.FunctionDeclaration)
        {
            Parameters = new List<Identifier>();
        }

        public FunctionDeclaration(Identifier name, IEnumerable<Identifier> parameters, Statement body)
            : this()
        {
            Name = name;
            Parameters.AddRange(parameters);
            Body = body;
        }
    }
}
