/*
 * Describes a declared function for the interpreter. The constructor copies the name and parameter
 * names from a FunctionDeclaration, then calls GetVariableUsed on the body to collect the
 * identifiers it mentions. Names that are not parameters become Locals, so each identifier the
 * walk reaches is either a parameter or a local. GetVariableUsed walks the syntax tree with an
 * explicit stack and returns each distinct name once, in the order it is first popped.
 * RuntimeMethodInfo later reads Parameters and Locals to build the variable table for one call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PseudoInterpreter.Ast;

namespace PseudoInterpreter.Interpreter
{
    /// <summary>
    /// Information about a method
    /// </summary>
    [System.ComponentModel.ImmutableObject(true)]
    public sealed class MethodInfo
    {
        /// <summary>
        /// The name of the method
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// The parameters of the method
        /// </summary>
        public readonly ReadOnlyCollection<string> Parameters;

        /// <summary>
        /// The local variables in the method
        /// </summary>
        public readonly ReadOnlyCollection<string> Locals;

        /// <summary>
        /// The declaration of the method
        /// </summary>
        public readonly FunctionDeclaration Declaration;

        // Determine the local variables used in the given root element
        internal static string[] GetVariableUsed(Node root)
        {
            // seen makes each name count once, while locals keeps the order of first discovery,
            // which is the order the caller receives.
            var seen = new HashSet<string>();
            // An explicit stack replaces recursion, so deeply nested trees do not deepen the call
            // stack.
            var stack = new Stack<Node>();
            var locals = new List<string>();
            stack.Push(root);
            while (stack.Count != 0)
            {
                var node = stack.Pop();
                // The cases below push child fields without checking them, so absent children
                // arrive here as null and are dropped.
                if(node == null)
                {
                    continue;
                }
                // A node type with no case here contributes no names, and none of its children are
                // visited.
                switch(node.NodeType)
                {
                    case NodeType.ArrayExpression:
                        {
                            stack.Push(((ArrayExpression)node).Array);
                            stack.Push(((ArrayExpression)node).Index);
                            break;
                        }
                    case NodeType.ArrayRangeExpression:
                        {
                            stack.Push(((ArrayRangeExpression)node).Array);
                            stack.Push(((ArrayRangeExpression)node).Start);
                            stack.Push(((ArrayRangeExpression)node).End);
                            break;
                        }
                    case NodeType.BinaryExpression:
                        {
                            // The stack is last-in first-out, so Right is popped before Left: for
                            // a + b the result lists b before a. Names therefore come out in
                            // traversal order, not source order.
                            stack.Push(((BinaryExpression)node).Left);
                            stack.Push(((BinaryExpression)node).Right);
                            break;
                        }
                    case NodeType.BlockStatement:
                        {
                            var block = (BlockStatement)node;
                            // Because statements are pushed front to back, the last statement of
                            // the block is examined first.
                            for (int i = 0; i < block.Body.Count; i++)
                            {
                                stack.Push(block.Body[i]);
                            }
                            break;
                        }
                    case NodeType.ExpressionStatement:
                        {
                            stack.Push(((ExpressionStatement)node).Expression);
                            break;
                        }
                    case NodeType.ForStatement:
                        {
                            stack.Push(((ForStatement)node).Initial);
                            stack.Push(((ForStatement)node).End);
                            stack.Push(((ForStatement)node).Body);
                            break;
                        }
                    case NodeType.CallExpression:
                        {
                            var call = (CallExpression)node;
                            // The callee expression is walked too, so when it is an Identifier the
                            // function's own name is collected along with the variables.
                            stack.Push(call.Function);
                            for(int i = 0; i < call.Arguments.Count; i++)
                            {
                                stack.Push(call.Arguments[i]);
                            }
                            break;
                        }
                    case NodeType.GroupExpression:
                        {
                            stack.Push(((GroupExpression)node).Expression);
                            break;
                        }
                    case NodeType.IfStatement:
                        {
                            stack.Push(((IfStatement)node).Test);
                            stack.Push(((IfStatement)node).Consequent);
                            stack.Push(((IfStatement)node).Alternate);
                            break;
                        }
                    case NodeType.MemberAccessor:
                        {
                            // Only the Object side is walked, and nothing else in the accessor
                            // adds a name.
                            stack.Push(((MemberAccessor)node).Object);
                            break;
                        }
                    case NodeType.ReturnStatement:
                        {
                            stack.Push(((ReturnStatement)node).Argument);
                            break;
                        }
                    case NodeType.UnaryExpression:
                        {
                            stack.Push(((UnaryExpression)node).Argument);
                            break;
                        }
                    case NodeType.WhileStatement:
                        {
                            stack.Push(((WhileStatement)node).Test);
                            stack.Push(((WhileStatement)node).Body);
                            break;
                        }
                    // These are the important ones
                    case NodeType.Identifier:
                        {
                            // Every Identifier reached, whether it is read or assigned, counts as
                            // a variable name; the first sighting is recorded and repeats are
                            // ignored.
                            var name = ((Identifier)node).Name;
                            if(!seen.Contains(name))
                            {
                                seen.Add(name);
                                locals.Add(name);
                            }
                            break;
                        }
                    // These nodes may contain function declarations
                    // which we don't examine while looking for locals
                    case NodeType.ProgramStatement:
                        {
                            var program = (ProgramStatement)node;
                            foreach(var st in program.Body)
                            {
                                // Function declarations at program level are skipped, so their
                                // parameters and bodies add no names to the enclosing scope.
                                if(st.NodeType == NodeType.FunctionDeclaration)
                                {
                                    continue;
                                }
                                stack.Push(st);
                            }
                            break;
                        }
                    case NodeType.ArrayInitializationExpression:
                        {
                            var init = (ArrayInitializationExpression)node;
                            foreach (var expr in init.Values)
                            {
                                stack.Push(expr);
                            }
                            break;
                        }
                    case NodeType.SetInitializationExpression:
                        {
                            var init = (SetInitializationExpression)node;
                            foreach(var expr in init.Values)
                            {
                                stack.Push(expr);
                            }
                            break;
                        }
                    case NodeType.ForEachStatement:
                        {
                            var forEach = (ForEachStatement)node;
                            // The loop variable is pushed like any other expression, so an
                            // Identifier here becomes one of the returned names.
                            stack.Push(forEach.IterationVariable);
                            stack.Push(forEach.Iterable);
                            stack.Push(forEach.Body);
                            break;
                        }
                    case NodeType.PrintStatement:
                        {
                            stack.Push(((PrintStatement)node).Argument);
                            break;
                        }
                    case NodeType.RepeatStatement:
                        {
                            stack.Push(((RepeatStatement)node).Test);
                            stack.Push(((RepeatStatement)node).Body);
                            break;
                        }
                    case NodeType.SwapStatement:
                        {
                            stack.Push(((SwapStatement)node).Left);
                            stack.Push(((SwapStatement)node).Right);
                            break;
                        }
                }
            }
            return locals.ToArray();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MethodInfo"/> class.
        /// </summary>
        /// <param name="statement">The statement.</param>
        public MethodInfo(FunctionDeclaration statement)
        {
            Declaration = statement;
            // seen holds the parameter names so that the loop further down can drop them from the
            // body's identifiers.
            var seen = new HashSet<string>();
            Name = statement.Name.Name;
            // Parameters keep declaration order, which is the order RuntimeMethodInfo pairs them
            // with call arguments. A repeated parameter name stays in args twice, and
            // RuntimeMethodInfo's Dictionary.Add then throws on the second copy.
            var args = new string[statement.Parameters.Count];
            for (int i = 0; i < args.Length; i++)
            {
                args[i] = statement.Parameters[i].Name;
                seen.Add(args[i]);
            }
            // Only the body is scanned; parameter names enter through the loop above, not through
            // the walk.
            var allIdents = GetVariableUsed(statement.Body);
            var locals = new List<string>();
            for (int i = 0; i < allIdents.Length; i++)
            {
                // Example: parameters (n, i) and a body that mentions total, n and i give Locals =
                // [total]. A name used twice in the body was already reduced to one entry by
                // GetVariableUsed.
                if (seen.Contains(allIdents[i]))
                {
                    continue;
                }
                locals.Add(allIdents[i]);
            }
            // No other reference to the underlying list or array is kept, so these wrappers leave
            // Locals and Parameters fixed once construction ends.
            Locals = locals.AsReadOnly();
            Parameters = Array.AsReadOnly(args);
        }
    }
}
