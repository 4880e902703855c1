/*
 * Shows a parsed program as a lazily built WPF tree: the constructor parses the source held in
 * CodeProvider.Code and adds one root item per top-level statement. Each syntax node is rendered
 * in one of two modes through CreateNodes. With content false it is a single header item, and with
 * content true it is the list of child items shown under that header. Header items for nodes with
 * children get a placeholder child, and their real children are only built by
 * TreeViewItem_Expanded the first time the user opens them, so deep trees cost nothing until
 * explored. Parse errors replace the whole control with the exception message.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PseudoInterpreter.Ast;

namespace PseudoInterpreter.UI
{
    public partial class AstControl : UserControl
    {  
        /// <summary>
        /// Reads CodeProvider.Code only once, here, so the code must be assigned before the control
        /// is created; later changes to it are not shown.
        /// </summary>
        public AstControl() {
            InitializeComponent();
            try {
                AstParser parser = new AstParser(new StringReader(CodeProvider.Code));
                ProgramStatement program = parser.ParseTree();
                // Asking for the program's content rather than its header makes each top-level
                // statement a root item, so no ProgramStatement node appears at the top of the
                // tree.
                TreeViewItem[] content = CreateNodes(program, true, "");
                foreach (TreeViewItem i in content) {
                    AstTree.Items.Add(i);
                }
            }
            catch (Exception e) {
                // Any exception from parsing or building the first level lands here: a foreground
                // colour is set and the control's Content becomes the message text, replacing
                // whatever InitializeComponent produced.
                this.Foreground = new SolidColorBrush(Color.FromRgb(220, 50, 47));
                this.Content = e.Message;
            }
        }

        /// <summary>
        /// Central dispatcher that casts the node by its NodeType and forwards the mode flag and
        /// prefix unchanged. The prefix is the role label the parent gives the child, such as "Left
        /// " or "Body ", and it is prepended to the header.
        /// </summary>
        private static TreeViewItem[] CreateNodes(Node node, bool content, string prefix) {
            // A null child, for example an if statement without an else branch, still yields one
            // item, so callers that take element [0] get a visible "[Empty]" entry such as
            // "Alternate [Empty]".
            if (node == null)
                return new TreeViewItem[] { new TreeViewItem { Header = prefix + "[Empty]" } };
            switch (node.NodeType) {
                case NodeType.ArrayExpression:                              return CreateArrayAccessor((ArrayExpression)node, content, prefix);
                case NodeType.ArrayRangeExpression:                         return CreateArrayRange((ArrayRangeExpression)node, content, prefix);
                case NodeType.BinaryExpression:                             return CreateBinary((BinaryExpression)node, content, prefix);
                case NodeType.BlockStatement:                               return CreateBlock((BlockStatement)node, content, prefix);
                case NodeType.ConstantInteger:
                case NodeType.ConstantFloat:
                case NodeType.ConstantInfinity:
                case NodeType.ConstantNil:
                case NodeType.ConstantEmptySet:                             return CreateConstant((Constant)node, content, prefix);
                case NodeType.ExpressionStatement:                          return CreateExpression((ExpressionStatement)node, content, prefix);
                case NodeType.ForStatement:                                 return CreateFor((ForStatement)node, content, prefix);
                case NodeType.ForEachStatement:                             return CreateForEach((ForEachStatement)node, content, prefix);
                case NodeType.CallExpression:                               return CreateFunctionCall((CallExpression)node, content, prefix);
                case NodeType.FunctionDeclaration:                          return CreateFunctionDefinition((FunctionDeclaration)node, content, prefix);
                case NodeType.GroupExpression:                              return CreateGroup((GroupExpression)node, content, prefix);
                case NodeType.Identifier:                                   return CreateIdentifier((Identifier)node, content, prefix);
                case NodeType.IfStatement:                                  return CreateIf((IfStatement)node, content, prefix);
                case NodeType.MemberAccessor:                               return CreateMemberAccessor((MemberAccessor)node, content, prefix);
                case NodeType.ProgramStatement:                             return CreateProgram((ProgramStatement)node, content, prefix);
                case NodeType.ReturnStatement:                              return CreateReturn((ReturnStatement)node, content, prefix);
                case NodeType.UnaryExpression:                              return CreateUnary((UnaryExpression)node, content, prefix);
                case NodeType.WhileStatement:                               return CreateWhile((WhileStatement)node, content, prefix);
                case NodeType.RepeatStatement:                              return CreateRepeat((RepeatStatement)node, content, prefix);
                case NodeType.PrintStatement:                               return CreatePrint((PrintStatement)node, content, prefix);
                case NodeType.SwapStatement:                                return CreateSwap((SwapStatement)node, content, prefix);
                case NodeType.ArrayInitializationExpression:                return CreateArrayInitializationExpression((ArrayInitializationExpression)node, content, prefix);
                case NodeType.SetInitializationExpression:                  return CreateSetInitializationExpression((SetInitializationExpression)node, content, prefix);               
            }
            // Node types not listed in the switch produce null instead of an array.
            return null;
        }

        /// <summary>
        /// Identifiers are leaves and never call SetExpandable, so they are never opened; the
        /// content branch simply reports no children.
        /// </summary>
        private static TreeViewItem[] CreateIdentifier(Identifier i, bool content, string prefix) {
            if (content)
                return new TreeViewItem[0];
            return new TreeViewItem[] { new TreeViewItem() { Header = prefix + "[Identifier " + i.Name + "]" } };
        }

        /// <summary>
        /// Leaf like identifiers: only the header mode draws anything, and the text shows the
        /// constant's kind plus its value where it has one.
        /// </summary>
        private static TreeViewItem[] CreateConstant(Constant c, bool content, string prefix) {
            if (content)
                return new TreeViewItem[0];
            string header = "";
            switch (c.NodeType)
            {
                // Float constants are labelled "ConstantDouble". For example, an integer 5 with
                // prefix "Left " becomes "Left [ConstantInteger 5]".
                case NodeType.ConstantFloat:       header = prefix + "[ConstantDouble " + ((ConstantFloat)c).Value + "]"; break;
                case NodeType.ConstantInfinity:    header = prefix + "[ConstantInfinity]"; break;
                case NodeType.ConstantInteger:     header = prefix + "[ConstantInteger " + ((ConstantInteger)c).Value + "]"; break;
                case NodeType.ConstantNil:         header = prefix + "[ConstantNil]"; break;
                case NodeType.ConstantEmptySet:    header = prefix + "[ConstantEmptySet]"; break;
            }
            return new TreeViewItem[] { new TreeViewItem() { Header = header } };
        }

        /// <summary>
        /// In content mode every element becomes one header item with no role prefix, keeping the
        /// source order of Values.
        /// </summary>
        private static TreeViewItem[] CreateArrayInitializationExpression(ArrayInitializationExpression e, bool content, string prefix) {
            if (content) {
                return e.Values.Select(x => CreateNodes(x, false, "")[0]).ToArray();
            }
            TreeViewItem item = new TreeViewItem();
            item.Header = prefix + "[ArrayInitializationExpression]";
            // An empty literal gets no placeholder child, so it shows as a leaf without an
            // expander, because expanding it would have nothing to add.
            if (e.Values.Count != 0) {
                SetExpandable(item, e);
            }
            return new TreeViewItem[] { item };
        }

        /// <summary>
        /// Same scheme as the array literal: element headers in order as content, and an expander
        /// only when at least one value exists.
        /// </summary>
        private static TreeViewItem[] CreateSetInitializationExpression(SetInitializationExpression e, bool content, string prefix) {
            if (content) {
                return e.Values.Select(x => CreateNodes(x, false, "")[0]).ToArray();
            }
            TreeViewItem item = new TreeViewItem();
            item.Header = prefix + "[SetInitializationExpression]";
            if (e.Values.Count != 0) {
                SetExpandable(item, e);
            }
            return new TreeViewItem[] { item };
        }

        /// <summary>
        /// Content shows the three parts in a fixed order (array, start, end), each labelled by its
        /// role through the prefix.
        /// </summary>
        private static TreeViewItem[] CreateArrayRange(ArrayRangeExpression e, bool content, string prefix) {
            if (content)
                return new TreeViewItem[] {
                    CreateNodes(e.Array, false, "Array ")[0],
                    CreateNodes(e.Start, false, "Start ")[0],
                    CreateNodes(e.End, false, "End ")[0],
                };
            TreeViewItem item = new TreeViewItem();
            item.Header = prefix + "[ArrayRangeExpression]";
            SetExpandable(item, e);
            return new TreeViewItem[] { item };
        }

        /// <summary>
        /// Content is the indexed array followed by the index, each a collapsed header labelled by
        /// role.
        /// </summary>
        private static TreeViewItem[] CreateArrayAccessor(ArrayExpression e, bool content, string prefix) {
            if (content)
                return new TreeViewItem[] {
                    CreateNodes(e.Array, false, "Array ")[0],
                    CreateNodes(e.Index, false, "Index ")[0],
                };
            TreeViewItem item = new TreeViewItem();
            item.Header = prefix + "[ArrayExpression]";
            SetExpandable(item, e);
            return new TreeViewItem[] { item };
        }

        private static TreeViewItem[] CreateFunctionCall(CallExpression e, bool content, string prefix) {
            // Arguments are grouped under a synthetic "[Arguments]" item filled right away with
            // argument headers. That item has no Tag or handler, so it is not built lazily. With
            // zero arguments it has no children and shows no expander.
            if (content) {
                TreeViewItem argumentObject = new TreeViewItem();
                for (int i = 0; i < e.Arguments.Count; i++) {
                    argumentObject.Items.Add(CreateNodes(e.Arguments[i], false, "")[0]);
                }
                argumentObject.Header = "[Arguments]";
                return new TreeViewItem[] { CreateNodes(e.Function, false, "Function ")[0], argumentObject };
            }
            TreeViewItem item = new TreeViewItem();
            item.Header = prefix + "[CallExpression]";
            SetExpandable(item, e);
            return new TreeViewItem[] { item };
        }

        /// <summary>
        /// Content is the object expression followed by the member node, labelled "Object " and
        /// "Member ".
        /// </summary>
        private static TreeViewItem[] CreateMemberAccessor(MemberAccessor ma, bool content, string prefix) {
            if (content)
                return new TreeViewItem[] {
                    CreateNodes(ma.Object, false, "Object ")[0],
                    CreateNodes(ma.Member, false, "Member ")[0],
                };
            TreeViewItem item = new TreeViewItem();
            item.Header = prefix + "[MemberAccessor]";
            SetExpandable(item, ma);
            return new TreeViewItem[] { item };
        }

        private static TreeViewItem[] CreateGroup(GroupExpression e, bool content, string prefix) {
            // Returns the inner expression's own header array directly; since header mode always
            // yields one item, the group shows exactly one child.
            if (content)
                return CreateNodes(e.Expression, false, "");
            TreeViewItem item = new TreeViewItem();
            // GroupType is written into the header, so the grouping kind is visible without
            // expanding.
            item.Header = prefix + "[GroupExpression " + e.GroupType + "]";
            SetExpandable(item, e);
            return new TreeViewItem[] { item };
        }

        /// <summary>
        /// The operator goes in the header and the two operands become the children, left before
        /// right.
        /// </summary>
        private static TreeViewItem[] CreateBinary(BinaryExpression e, bool content, string prefix) {
            if (content)
                return new TreeViewItem[] {
                    CreateNodes(e.Left, false, "Left ")[0],
                    CreateNodes(e.Right, false, "Right ")[0],
                };
            TreeViewItem item = new TreeViewItem();
            item.Header = prefix + "[BinaryExpression " + e.Operator + "]";
            SetExpandable(item, e);
            return new TreeViewItem[] { item };
        }

        /// <summary>
        /// Like a group, the single operand is the only child, and the operator is shown in the
        /// header.
        /// </summary>
        private static TreeViewItem[] CreateUnary(UnaryExpression e, bool content, string prefix) {
            if (content)
                return CreateNodes(e.Argument, false, "");
            TreeViewItem item = new TreeViewItem();
            item.Header = prefix + "[UnaryExpression " + e.Operator + "]";
            SetExpandable(item, e);
            return new TreeViewItem[] { item };
        }

        /// <summary>
        /// One header per body statement in order; the constructor uses this branch for the top
        /// level.
        /// </summary>
        private static TreeViewItem[] CreateProgram(ProgramStatement s, bool content, string prefix) {
            if (content) {
                TreeViewItem[] nodes = new TreeViewItem[s.Body.Count];
                for (int i = 0; i < nodes.Length; i++) {
                    nodes[i] = CreateNodes(s.Body[i], false, "")[0]; 
                }
                return nodes; 
            }
            TreeViewItem item = new TreeViewItem();
            item.Header = prefix + "[ProgramStatement]";
            SetExpandable(item, s);
            return new TreeViewItem[] { item };
        }

        /// <summary>
        /// Parameters are collected eagerly under a synthetic "[Parameters]" item, like call
        /// arguments. The body follows as a lazily expandable "Body " child. The function's name is
        /// read from the Identifier in s.Name for the header.
        /// </summary>
        private static TreeViewItem[] CreateFunctionDefinition(FunctionDeclaration s, bool content, string prefix) {
            if (content) {
                TreeViewItem paramsNode = new TreeViewItem();
                paramsNode.Header = "[Parameters]";
                foreach(Identifier param in s.Parameters) {
                    paramsNode.Items.Add(CreateNodes(param, false, "")[0]);
                }
                return new TreeViewItem[] { paramsNode, CreateNodes(s.Body, false, "Body ")[0]};
            }
            TreeViewItem item = new TreeViewItem();
            item.Header = prefix + "[FunctionDeclaration " + s.Name.Name + "]";
            SetExpandable(item, s);

            return new TreeViewItem[] { item };
        }

        /// <summary>
        /// Content is the wrapped expression's header alone, without a role prefix.
        /// </summary>
        private static TreeViewItem[] CreateExpression(ExpressionStatement s, bool content, string prefix) {
            if (content)
                return new TreeViewItem[] { CreateNodes(s.Expression, false, "")[0] };
            TreeViewItem item = new TreeViewItem();
            item.Header = prefix + "[ExpressionStatement]";
            SetExpandable(item, s);
            return new TreeViewItem[] { item };
        }

        /// <summary>
        /// Same layout as the program: each statement of the block becomes one collapsed header in
        /// body order.
        /// </summary>
        private static TreeViewItem[] CreateBlock(BlockStatement s, bool content, string prefix) {
            if (content) {
                TreeViewItem[] bodies = new TreeViewItem[s.Body.Count];
                for (int i = 0; i < bodies.Length; i++) {
                    bodies[i] = CreateNodes(s.Body[i], false, "")[0];
                }
                return bodies;
            }
            TreeViewItem item = new TreeViewItem();
            item.Header = prefix + "[BlockStatement]";
            SetExpandable(item, s);
            return new TreeViewItem[] {  item };
        }

        /// <summary>
        /// A return with no value passes null to CreateNodes and therefore shows an "[Empty]"
        /// child.
        /// </summary>
        private static TreeViewItem[] CreateReturn(ReturnStatement s, bool content, string prefix) {

            if (content)
                return new TreeViewItem[] { CreateNodes(s.Argument, false, "")[0] };
            TreeViewItem item = new TreeViewItem();
            item.Header = prefix + "[ReturnStatement]";
            SetExpandable(item, s);
            return new TreeViewItem[] { item };
        }

        /// <summary>
        /// Shows the printed argument as the single child; a null argument would appear as
        /// "[Empty]".
        /// </summary>
        private static TreeViewItem[] CreatePrint(PrintStatement s, bool content, string prefix) {

            if (content)
                return new TreeViewItem[] { CreateNodes(s.Argument, false, "")[0] };
            TreeViewItem item = new TreeViewItem();
            item.Header = prefix + "[PrintStatement]";
            SetExpandable(item, s);
            return new TreeViewItem[] { item };
        }

        /// <summary>
        /// Both operands are shown with role labels, left first.
        /// </summary>
        private static TreeViewItem[] CreateSwap(SwapStatement s, bool content, string prefix) {

            if (content)
                return new TreeViewItem[] { 
                    CreateNodes(s.Left, false, "Left ")[0],
                    CreateNodes(s.Right, false, "Right ")[0],
                }; 
            TreeViewItem item = new TreeViewItem();
            item.Header = prefix + "[SwapStatement]";
            SetExpandable(item, s);
            return new TreeViewItem[] { item };
        }

        /// <summary>
        /// All three branches are always listed, so a missing alternate appears as "Alternate
        /// [Empty]" and the else position is never dropped.
        /// </summary>
        private static TreeViewItem[] CreateIf(IfStatement s, bool content, string prefix) {

            if (content)
                return new TreeViewItem[] {
                    CreateNodes(s.Test, false, "Test ")[0],
                    CreateNodes(s.Consequent, false, "Consequent ")[0],
                    CreateNodes(s.Alternate, false, "Alternate ")[0],
                };
            TreeViewItem item = new TreeViewItem();
            item.Header = prefix + "[IfStatement]";
            SetExpandable(item, s);
            return new TreeViewItem[] { item };
        }

        private static TreeViewItem[] CreateFor(ForStatement s, bool content, string prefix) {

            // The iteration type is not a node, so it is shown as a plain text item with no
            // children ahead of the bounds and the body.
            if (content)
                return new TreeViewItem[] {
                    new TreeViewItem() { Header = "IterationType " + s.IterationType },
                    CreateNodes(s.Initial, false, "Initial ")[0], 
                    CreateNodes(s.End, false, "End ")[0],
                    CreateNodes(s.Body, false, "Body ")[0],
                };
            TreeViewItem item = new TreeViewItem();
            item.Header = prefix + "[ForStatement]";
            SetExpandable(item, s);
            return new TreeViewItem[] { item };
        }

        private static TreeViewItem[] CreateForEach(ForEachStatement s, bool content, string prefix) {

            // The loop variable is labelled "IterationOver ", then the collection and the body
            // follow.
            if (content)
                return new TreeViewItem[] {
                    CreateNodes(s.IterationVariable, false, "IterationOver ")[0],
                    CreateNodes(s.Iterable, false, "Iterable ")[0],
                    CreateNodes(s.Body, false, "Body ")[0],
                };
            TreeViewItem item = new TreeViewItem();
            item.Header = prefix + "[ForEachStatement]";
            SetExpandable(item, s);
            return new TreeViewItem[] { item };
        }

        private static TreeViewItem[] CreateWhile(WhileStatement s, bool content, string prefix) {

            // Test comes before body, matching the order in which a while loop checks before
            // running.
            if (content)
                return new TreeViewItem[] {
                    CreateNodes(s.Test, false,  "Test ")[0],
                    CreateNodes(s.Body, false,  "Body ")[0],
                };
            TreeViewItem item = new TreeViewItem();
            item.Header = prefix + "[WhileStatement]";
            SetExpandable(item, s);
            return new TreeViewItem[] { item };
        }

        private static TreeViewItem[] CreateRepeat(RepeatStatement s, bool content, string prefix) {

            // Body is listed before test here, mirroring a repeat loop's check after the body.
            if (content)
                return new TreeViewItem[] {                    
                    CreateNodes(s.Body, false,  "Body ")[0],
                    CreateNodes(s.Test, false, "Test ")[0],                    
                };
            TreeViewItem item = new TreeViewItem();
            item.Header = prefix + "[RepeatStatement]";
            SetExpandable(item, s);
            return new TreeViewItem[] { item };
        }

        /// <summary>
        /// Three steps make a header lazy. Tag keeps the node so the handler can build its children
        /// later. The Expanded subscription triggers that build. The blank placeholder child makes
        /// the TreeView draw an expander before any real children exist.
        /// </summary>
        private static void SetExpandable(TreeViewItem item, Node node) {
            item.Tag = node;
            item.Expanded += TreeViewItem_Expanded;
            item.Items.Add(new TreeViewItem());
        }

        /// <summary>
        /// Runs on the first expansion of an item that SetExpandable prepared and swaps the
        /// placeholder for the node's real children.
        /// </summary>
        private static void TreeViewItem_Expanded(object sender, RoutedEventArgs e) {
            TreeViewItem item = (TreeViewItem)sender;
            // Unsubscribing first means the children are built only once. Reopening a collapsed
            // item keeps its existing subtree and the expansion state inside it. Expanded is a
            // bubbling routed event, and this removal also stops a child's expansion from
            // rebuilding the parent.
            item.Expanded -= TreeViewItem_Expanded;
            TreeViewItem[] content = CreateNodes((Node)item.Tag, true, "");
            // Clearing removes the blank placeholder before the real children are added; without
            // it an empty extra row would stay at the top.
            item.Items.Clear();
            foreach(TreeViewItem contentNode in content) {
                item.Items.Add(contentNode);
            }
        }
    }
    /// <summary>
    /// Shared, mutable holder for the source text; AstControl reads it once when it is constructed.
    /// </summary>
    internal static class CodeProvider {
        public static string Code = "";
    }
}
