/*
 * Tokenizes the text in CodeProvider.Code once, when the control is built, and shows each token as
 * a coloured, bracketed label in the CodeArea flow document. The constructor stores the token
 * sequence, and PrepareDocument walks it, asking FormatToken for the inlines of each token and
 * grouping them into paragraphs by statement and block markers. If tokenizing or building the
 * document throws, PrepareErrorDocument shows the exception message instead. CodeArea_SizeChanged
 * then keeps the document's page width equal to the control's width.
 */
using PseudoInterpreter.Tokenizer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace PseudoInterpreter.UI
{
    /// <summary>
    /// Interaction logic for TokenControl.xaml
    /// </summary>
    public partial class TokenControl : UserControl
    {

        #region Solarized colors

        /*
            base03  #002b36  8/4 brblack  234 #1c1c1c 15 -12 -12  
            base02  #073642  0/4 black    235 #262626 20 -12 -12  
            base01  #586e75 10/7 brgreen  240 #4e4e4e 45 -07 -07  
            base00  #657b83 11/7 bryellow 241 #585858 50 -07 -07  
            base0   #839496 12/6 brblue   244 #808080 60 -06 -03  
            base1   #93a1a1 14/4 brcyan   245 #8a8a8a 65 -05 -02  
            base2   #eee8d5  7/7 white    254 #e4e4e4 92 -00  10  
            base3   #fdf6e3 15/7 brwhite  230 #ffffd7 97  00  10  
            yellow  #b58900  3/3 yellow   136 #af8700 60  10  65  
            orange  #cb4b16  9/3 brred    166 #d75f00 50  50  55  
            red     #dc322f  1/1 red      160 #d70000 50  65  45  
            magenta #d33682  5/5 magenta  125 #af005f 50  65 -05  
            violet  #6c71c4 13/5 brmagenta 61 #5f5faf 50  15 -45  
            blue    #268bd2  4/4 blue      33 #0087ff 55 -10 -45  
            cyan    #2aa198  6/6 cyan      37 #00afaf 60 -35 -05  
            green   #859900  2/2 green    64 #5f8700 60 -20  65  
         */

        private static SolidColorBrush Green = new SolidColorBrush(Color.FromRgb(133, 153, 0));
        private static SolidColorBrush Cyan = new SolidColorBrush(Color.FromRgb(42, 161, 152));
        private static SolidColorBrush Blue = new SolidColorBrush(Color.FromRgb(38, 139, 210));
        private static SolidColorBrush Violet = new SolidColorBrush(Color.FromRgb(108, 113, 196));
        private static SolidColorBrush Magenta = new SolidColorBrush(Color.FromRgb(211, 54, 130));
        private static SolidColorBrush Red = new SolidColorBrush(Color.FromRgb(220, 50, 47));
        private static SolidColorBrush Orange = new SolidColorBrush(Color.FromRgb(203, 75, 22));
        private static SolidColorBrush Yellow = new SolidColorBrush(Color.FromRgb(181, 137, 0));
        /// <summary>
        /// Unlike the other brushes, this one uses a named colour; FormatToken's brackets build
        /// their own white brushes rather than reusing it.
        /// </summary>
        private static SolidColorBrush White = new SolidColorBrush(Colors.White);

        #endregion

        /// <summary>
        /// Set only by the constructor and read once by PrepareDocument.
        /// </summary>
        private IEnumerable<Token> Tokens;

        public TokenControl()
        {
            InitializeComponent();
            // The code string is read a single time here, so later changes to CodeProvider.Code
            // are not shown by this control.
            Tokenizer.Tokenizer tokenizer = new Tokenizer.Tokenizer(new StringReader(CodeProvider.Code));
            try
            {
                Tokens = tokenizer.Tokenize();
                // PrepareDocument is inside the try as well, so an exception while enumerating or
                // formatting the tokens also ends in the error document, since CodeArea.Document
                // is assigned only as its last step.
                PrepareDocument();
            } 
            catch (Exception e)
            {
                PrepareErrorDocument(e.Message);
            }
        }

        /// <summary>
        /// Replaces the whole document with one zero-margin paragraph holding the message in red.
        /// </summary>
        private void PrepareErrorDocument(string error)
        {
            Paragraph currentParagraph = new Paragraph();
            currentParagraph.Margin = new Thickness(0);

            FlowDocument document = new FlowDocument();

            Run errorMessage = new Run();
            errorMessage.Text = error;
            errorMessage.Foreground = Red;

            currentParagraph.Inlines.Add(errorMessage);

            document.Blocks.Add(currentParagraph);

            CodeArea.Document = document;
        }

        /// <summary>
        /// Builds a new document and assigns it at the end. For tokens "x = 1 ; {" the Identifier
        /// opens an empty paragraph, which is added to the document at once. Assignment and Integer
        /// are appended to it, and EndStatement closes it and starts a fresh one. StartBlock finds
        /// that fresh paragraph empty, fills it, adds it and starts another.
        /// </summary>
        private void PrepareDocument()
        {
            Paragraph currentParagraph = new Paragraph();
            currentParagraph.Margin = new Thickness(0);

            var document = new FlowDocument();

            foreach (var t in Tokens)
            {
                switch (t.TokenType)
                {
                    // StartBlock and EndBlock each get a paragraph of their own, separate from the
                    // tokens before and after them.
                    case TokenType.StartBlock:
                    case TokenType.EndBlock:
                        // Reuses the current paragraph when it is still empty and not yet in the
                        // document; otherwise the earlier line stays as it is and the marker moves
                        // to a new one.
                        if (currentParagraph.Inlines.Count != 0)
                        {
                            currentParagraph = new Paragraph();
                            currentParagraph.Margin = new Thickness(0);
                        }

                        currentParagraph.Inlines.AddRange(FormatToken(t));

                        document.Blocks.Add(currentParagraph);

                        currentParagraph = new Paragraph();
                        currentParagraph.Margin = new Thickness(0);
                        break;
                    case TokenType.EndStatement:
                        // Inlines.Count is zero only for a paragraph not yet in the document, so
                        // this adds each paragraph exactly once. An EndStatement straight after a
                        // marker therefore gets a paragraph of its own.
                        if (currentParagraph.Inlines.Count == 0)
                        {
                            document.Blocks.Add(currentParagraph);
                        }

                        // The EndStatement token is shown at the end of the line it closes, and
                        // the next token starts a new paragraph.
                        currentParagraph.Inlines.AddRange(FormatToken(t));

                        currentParagraph = new Paragraph();
                        currentParagraph.Margin = new Thickness(0);
                        break;
                    default:
                        // An empty current paragraph is not in the document yet, so it is added
                        // before the first token goes into it. Later tokens show up through the
                        // same reference.
                        if (currentParagraph.Inlines.Count == 0)
                        {
                            document.Blocks.Add(currentParagraph);
                        }

                        currentParagraph.Inlines.AddRange(FormatToken(t));
                        break;
                }
            }

            // A paragraph left empty after the last token was never added, so no blank trailing
            // line appears.
            CodeArea.Document = document;
        }

        /// <summary>
        /// Returns three inlines for one token: a white "[", a run with the coloured label, and a
        /// white "] ". The label is usually the enum name, so Plus gives "[Plus] " in red.
        /// Constants and identifiers add their value, so an IntegerToken with Value 5 gives
        /// "[Integer 5] ".
        /// </summary>
        private IEnumerable<Inline> FormatToken(Token token)
        {
            List<Inline> output = new List<Inline>();

            output.Add(new Run { Text = "[", Foreground = new SolidColorBrush(Colors.White) });

            var run = new Run();
            output.Add(run);

            // Token types are coloured by group. A type with no case here leaves the middle run
            // with no text or brush, so it shows as bare brackets.
            switch (token.TokenType)
            {
                case TokenType.LogicalAnd:
                case TokenType.Assignment:
                case TokenType.Equal:
                case TokenType.Greater:
                case TokenType.GreaterEqual:
                case TokenType.Different:
                    run.Text = token.TokenType.ToString();
                    run.Foreground = Yellow;
                    break;
                case TokenType.Else:
                case TokenType.If:
                case TokenType.Range:
                case TokenType.LogicalNot:
                case TokenType.For:
                case TokenType.To:
                case TokenType.Downto:
                case TokenType.While:
                case TokenType.Repeat:
                case TokenType.Until:
                case TokenType.Return:
                case TokenType.Print:
                case TokenType.Swap:
                case TokenType.Then:
                case TokenType.Each:
                case TokenType.Infinity:
                case TokenType.Nil:
                    run.Text = token.TokenType.ToString();
                    run.Foreground = Blue;
                    break;
                case TokenType.Plus:
                case TokenType.Minus:
                case TokenType.Div:
                case TokenType.Less:
                case TokenType.LessEqual:
                case TokenType.Remainder:
                case TokenType.Mult:
                case TokenType.LogicalOr:
                case TokenType.StartGroup:
                case TokenType.EndGroup:
                case TokenType.StartSet:
                case TokenType.EndSet:
                case TokenType.StartIndexer:
                case TokenType.EndIndexer:
                case TokenType.EndArgument:
                case TokenType.MemberAccessor:
                case TokenType.DoubleArrow:
                case TokenType.StartFloor:
                case TokenType.EndFloor:
                case TokenType.StartCeiling:
                case TokenType.EndCeiling:
                    run.Text = token.TokenType.ToString();
                    run.Foreground = Red;
                    break;
                // The cast assumes every ConstantDouble token is a FloatToken. Any other type
                // throws InvalidCastException, which the constructor's catch turns into the red
                // error message.
                case TokenType.ConstantDouble:
                    run.Text = $"Double {((FloatToken)token).Value}";
                    run.Foreground = Green;
                    break;
                case TokenType.ConstantInteger:
                    // Like the double case, this cast throws for a ConstantInteger token of
                    // another class, and the constructor's catch shows the message.
                    run.Text = $"Integer {((IntegerToken)token).Value}";
                    run.Foreground = Green;
                    break;
                case TokenType.Identifier:
                    // The label is the enum name followed by the identifier's value, for example
                    // "Identifier count".
                    run.Text = $"{token.TokenType.ToString()} {((IdentifierToken)token).Value}";
                    run.Foreground = Green;
                    break;
                // EndInput has no case in PrepareDocument, so it is appended to the current line
                // like any ordinary token.
                case TokenType.EndInput:
                case TokenType.EndStatement:
                case TokenType.StartBlock:
                case TokenType.EndBlock:
                    run.Foreground = White;
                    run.Text = token.TokenType.ToString();
                    break;
                case TokenType.Union:
                case TokenType.Intersection:
                case TokenType.SetMinus:
                case TokenType.ElementOf:
                case TokenType.NotElementOf:
                case TokenType.SubsetOf:
                case TokenType.SupersetOf:
                case TokenType.SubsetOfEqual:
                case TokenType.SupersetOfEqual:
                case TokenType.EmptySet:
                    run.Text = token.TokenType.ToString();
                    run.Foreground = Orange;
                    break;
            }

            output.Add(new Run { Text = "] ", Foreground = new SolidColorBrush(Colors.White) });

            return output;
        }

        /// <summary>
        /// Page width is reset on each resize so the document's lines wrap to the visible width of
        /// CodeArea. The document always exists by then, because both constructor paths assign one.
        /// </summary>
        private void CodeArea_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CodeArea.Document.PageWidth = CodeArea.ActualWidth;
        }
    }
}
