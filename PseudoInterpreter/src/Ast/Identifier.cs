/*
 * Expression node carrying a name string; the parameterless constructor leaves Name null.
 */
namespace PseudoInterpreter.Ast
{
    public sealed class Identifier : Expression
    {
        public string Name;

        public Identifier()
            : base(NodeType.Identifier)
        {
        }

        public Identifier(string name) : this()
        {
            Name = name;
        }
    }
}
