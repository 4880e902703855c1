using System;
using System.IO;
using System.Windows;
using PseudoInterpreter.Ast;
using PseudoInterpreter.Interpreter;

namespace PseudoInterpreter.UI
{
    public partial class MainWindow : Window
    {
        public MainWindow() {
            InitializeComponent();
        }

        /// <summary>
        /// TokenControl and AstControl read CodeProvider.Code only in their constructors, so both
        /// are made anew on each run. A parse or runtime failure ends the output with its message.
        /// </summary>
        private void RunButton_Click(object sender, RoutedEventArgs e) {
            CodeProvider.Code = CodeText.Text;
            TokensTab.Content = new TokenControl();
            TreeTab.Content = new AstControl();
            OutputText.Clear();
            try {
                AstParser parser = new AstParser(new StringReader(CodeProvider.Code));
                AstInterpreter interpreter = new AstInterpreter(parser.ParseTree());
                new InterpreterEnvironment(OutputText.AppendText).Join(interpreter);
                interpreter.Interpret();
            }
            catch (Exception exception) {
                OutputText.AppendText(exception.Message);
            }
        }
    }
}
