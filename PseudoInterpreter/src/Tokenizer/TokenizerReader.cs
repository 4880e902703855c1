/*
 * Wraps a TextReader and counts Line and Column, both starting at zero, for consumed characters so
 * that errors can cite a position; a newline advances Line and resets Column, and Peek changes
 * neither.
 */
using System.IO;

namespace PseudoInterpreter.Tokenizer
{
	internal sealed class TokenizerReader
	{
		private TextReader Reader;
		public int Line{get;private set;}
		public int Column{get;private set;}

		public TokenizerReader(TextReader reader)
		{
			Reader = reader;
			this.Line = 0;
			this.Column = 0;
		}

		public int Read()
		{
			int c = Reader.Read();
			if(c == '\n')
			{
				++Line;
				Column = 0;
			}
			else
			{
				if(c != -1)
					++Column;
			}
			return c;
		}

		public int Peek()
		{
			return Reader.Peek();
		}
	}
}
