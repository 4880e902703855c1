/*
 * Turns source text into a token stream, one logical statement at a time, with leading indentation
 * turned into StartBlock and EndBlock tokens. Tokenize loops while input remains:
 * TokenizeStatement reads words and symbols and hands each token to Emit, which buffers them in
 * EmittedTokens; Tokenize then yields the buffer and clears it for the next statement. On a
 * statement's first token, Emit compares the indentation measured by RemoveWhitespace with the
 * IndentationLevels stack to open or close blocks, then sets CurrentIndentation to -1 so that
 * later tokens skip the check. At end of input, every block still open is closed before EndInput.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PseudoInterpreter.Recursive;

namespace PseudoInterpreter.Tokenizer
{
	public sealed class Tokenizer
	{
		/// <summary>
		/// Characters that end a word or number; besides whitespace, this is every operator and
		/// bracket symbol that TokenizeStatement's symbol switch handles. '∅' is not in it, so it
		/// is read as a word and matched as a keyword.
		/// </summary>
		private static char[] IdentifierSeparator = {'[', ']', '(', ')', ':', '>', '<', '/', '+', '-', '*', '%', ',', '.', '=', ' ', '\t', '\n', '\r',
			'−', '∞', '∕', '∗', '∧', '∨', '≔', '≤', '≥', '≠', '÷', '×', '¬', '⌈', '⌉', '⌊', '⌋', '↔', '{', '}', '∪', '∩', '∈', '∉', 
			'⊃', '⊂', '⊆', '⊇', '\\', '∖', '!'};
		private TokenizerReader Reader;
		/// <summary>
		/// Stack of indentation widths of the open blocks; the bottom 0 is never popped, because
		/// widths are never negative.
		/// </summary>
		private List<int> IndentationLevels;
		private List<Token> EmittedTokens;
		/// <summary>
		/// Width of the current statement's leading whitespace until its first token is emitted,
		/// then -1 to mark indentation as settled.
		/// </summary>
		private int CurrentIndentation;

		public Tokenizer(TextReader reader)
		{
			Reader = new TokenizerReader(reader);
			// The base level 0 lets statements at column 0 open no block.
			IndentationLevels = new List<int>{0};
			EmittedTokens = new List<Token>();
			CurrentIndentation = 0;
		}

		public IEnumerable<Token> Tokenize()
		{
			while (Reader.Peek() != -1)
			{
				// Tokens are buffered per statement because Emit may insert block tokens ahead of
				// the first one.
				EmittedTokens.Clear();
				TokenizeStatement();
				// Emit drops this when the statement produced no token, so blank and comment-only
				// lines yield nothing.
				Emit(TokenType.EndStatement);

				foreach (Token token in EmittedTokens)
				{
					yield return token;
				}
			}

			// Closes each level above the base; for example, levels [0, 4, 8] give two EndBlock
			// tokens. TokenType values convert implicitly to Token here.
			for (int i = 0; i < IndentationLevels.Count - 1; ++i)
			{
				yield return TokenType.EndBlock;
			}

			yield return TokenType.EndInput;
		}

		/// <summary>
		/// Returns an empty string when the next character is a separator, a newline or end of
		/// input, which tells TokenizeStatement to dispatch on that symbol instead. A word starting
		/// with a letter may contain digits, such as "x1", but a digit at the start hands reading
		/// to ReadNumber.
		/// </summary>
		private string ReadIdentifier(out bool dotRead)
		{
			RemoveWhitespace();
			int c = Reader.Peek();
			if(c >= '0' && c <= '9')
				return ReadNumber(out dotRead);

			string word = "";
			dotRead = false;
			while(true)
			{
				//If there is nothing else, we won't be able to evaluate it
				c = Reader.Peek();
				if(c == -1 || IdentifierSeparator.Contains((char)c))
					return word;
				word += (char)c;
				Reader.Read();
			}
		}

		/// <summary>
		/// Reads digits followed by an optional base suffix or fraction; dotRead reports that a '.'
		/// was consumed right after the returned text and a second '.' is waiting, which the caller
		/// turns into Range. For example, "3..7" returns "3" with dotRead true, "1.5" returns "1.5"
		/// with dotRead false, and "1.5..3" returns "1.5" with dotRead true.
		/// </summary>
		private string ReadNumber(out bool dotRead)
		{
			dotRead = false;
			string integral = ReadIntegerDigits();
			int c = Reader.Peek();
			// The suffix stays on the string so that TryEmitInteger can choose the base; "101b"
			// later becomes 5.
			if(c == 'o' || c == 'd' || c == 'b')
			{
				Reader.Read();
				return integral + (char)c;
			}

			if(c == '.')
			{
				Reader.Read();
				dotRead = true;
				string fractional = ReadIntegerDigits();
				// No digits after the dot: this is valid only as the start of a "..", as in
				// "3..7"; "3.x" is rejected.
				if(fractional.Length == 0)
				{
					if(Reader.Peek() == '.')
						return integral;
					throw new InvalidDataException($"A number cannot have a dot without decimal part on line {Reader.Line}, column {Reader.Column} ");
				}
				// The consumed dot belonged to the fraction, not to a range.
				dotRead = false;
				c = Reader.Peek();
				// A dot after a fraction must start "..": one dot is consumed and the other is
				// left for the caller, while "1.5.x" is rejected.
				if(c == '.')
				{
					dotRead = true;
					Reader.Read();
					c = Reader.Peek();
					if(c == '.')
						return integral + '.' + fractional;
					throw new InvalidDataException($"A decimal number cannot be followed by only a dot on line {Reader.Line}, column {Reader.Column}");
				}
				// A letter directly after the fraction, as in "1.5x", is rejected.
				if(c != -1 && !IdentifierSeparator.Contains((char)c))
					throw new InvalidDataException($"A number cannot contain letters on line {Reader.Line}, column {Reader.Column}");
				return integral + '.' + fractional;
			}

			// A plain integer must end at a separator or end of input; "12x" is rejected below.
			if(c == -1 || IdentifierSeparator.Contains((char)c))
				return integral;

			throw new InvalidDataException($"A number cannot contain letters on line {Reader.Line}, column {Reader.Column}");
		}

		/// <summary>
		/// Returns an empty string when no digit follows, which ReadNumber uses to detect a missing
		/// fraction.
		/// </summary>
		private string ReadIntegerDigits()
		{
			string integral = string.Empty;
			while(true)
			{
				int c = Reader.Peek();
				if(c < '0' || c > '9')
					return integral;

				integral += (char)c;
				Reader.Read();
			}
		}

		/// <summary>
		/// Consumes spaces, tabs and carriage returns but stops before '\n', so TokenizeStatement
		/// still sees the line end. It returns the width, with tabs moving to the next multiple of
		/// 8: two spaces then a tab give 2, then 2 + 6 = 8.
		/// </summary>
		private int RemoveWhitespace()
		{
			int spaces = 0;
			while(true)
			{
				int c = Reader.Peek();
				if(c == -1 || !IsWhitespace((char)c) || c == '\n')
					return spaces;

				Reader.Read();
				if(c == '\t')
					spaces += 8 - (spaces % 8);
				else
					++spaces;
			}
		}

		private static bool IsWhitespace(char c)
		{
			return c == ' ' || c == '\t' || c == '\n' || c == '\r';
		}

		/// <summary>
		/// Only a statement's first token runs the indentation check, because it sets
		/// CurrentIndentation to -1; every other token goes straight to the buffer.
		/// </summary>
		private void Emit(Token token)
		{
			if(CurrentIndentation != -1 && token.TokenType != TokenType.EndInput)
			{ //Compute indentation level
				if(token.TokenType == TokenType.EndStatement)
				{ //Ignore extra newlines that don't mean anything
					return;
				}
				int prevIndentation = IndentationLevels[IndentationLevels.Count - 1];
				// Any deeper indentation opens exactly one block, however much deeper it is.
				if(prevIndentation < CurrentIndentation)
				{ //Create a new block
					IndentationLevels.Add(CurrentIndentation);
					EmittedTokens.Add(TokenType.StartBlock);
				}
				else if(prevIndentation > CurrentIndentation)
				{ //Ascend to previous block and emit end of blocks
					// Each popped level deeper than the current line emits one EndBlock.
					while( IndentationLevels.Count != 0 &&
						(prevIndentation = IndentationLevels[IndentationLevels.Count - 1]) > CurrentIndentation)
					{
						IndentationLevels.RemoveAt(IndentationLevels.Count - 1);
						EmittedTokens.Add(TokenType.EndBlock);
					}
					// The line must land on a level that is still open: with levels [0, 4, 8] and
					// a line at width 2, levels 8 and 4 are popped, 0 is reached, and 0 ≠ 2
					// throws.
					if(prevIndentation != CurrentIndentation)
						throw new InvalidDataException("Indentation level mismatch on line " + Reader.Line);
				}
				CurrentIndentation = -1;
			}
			EmittedTokens.Add(token);
		}

		/// <summary>
		/// Parses a digit-led word without a dot as a BigInteger, so large values do not overflow.
		/// The trailing o, d or b picks base 8, 10 or 2 and is left out of the digits.
		/// </summary>
		private bool TryEmitInteger(string str)
		{
			//First, check for a decimal point, as with it we know it's not an integer
			if(str.Contains('.'))
				return false;

			//A number would never start with a letter, so check the first character
			if(str[0] < '0' || str[0] > '9')
				return false;

			char last = str[str.Length - 1];
			int baseLength = str.Length;
			int numberBase = 0;
			switch(last)
			{
				case 'o':
					--baseLength;
					numberBase = 8;
					break;
				case 'd':
					--baseLength;
					numberBase = 10;
					break;
				case 'b':
					--baseLength;
					numberBase = 2;
					break;
				default:
					numberBase = 10;
					break;
			}
			
			System.Numerics.BigInteger integral = 0;
			for(int i = 0; i < baseLength; ++i)
			{
				// Each digit must be below the base: "17o" gives 1*8+7 = 15, while "12b" throws on
				// '2'.
				if(str[i] > '0' + numberBase - 1)
					throw new InvalidDataException($"Integer number is not on the specified base {str}");
				integral = integral * numberBase + (str[i] - '0');
			}

			Emit(new IntegerToken(integral));
			return true;
		}

		/// <summary>
		/// Reached only after TryEmitInteger declines, so a digit-led word here contains a dot; the
		/// invariant culture makes '.' the decimal separator whatever the machine's locale.
		/// </summary>
		private bool TryEmitFloat(string str)
		{
			//A number would never start with a letter, so check the first character
			if(str[0] < '0' || str[0] > '9')
				return false;

			double f = double.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
			Emit(new FloatToken(f));
			return true;
		}

		/// <summary>
		/// Reads one logical statement, which may span several physical lines. The five counters
		/// track open brackets, and mightBeUnaryMinus is set after tokens that need an operand to
		/// follow and cleared after operands and opening brackets. While either is pending, a
		/// newline does not end the statement and end of input is an error.
		/// </summary>
		private void TokenizeStatement()
		{
			// Measured before any token, so Emit can compare it on the first token; continuation
			// lines are not measured again.
			CurrentIndentation = RemoveWhitespace();
			bool mightBeUnaryMinus = false;

			int parentheses = 0;
			int indexers = 0;
			int floors = 0;
			int ceilings = 0;
			int sets = 0;

			while(true)
			{
				bool readMemberAccessor;
				string identifier = ReadIdentifier(out readMemberAccessor);
				// An empty word means the next character is a separator, a newline or end of
				// input.
				if(identifier.Length == 0)
				{
					switch(Reader.Peek())
					{
						// A single '=' is the Equal comparison; assignment is written ":=" or "≔".
						case '=':
							mightBeUnaryMinus = true;
							Reader.Read();
							Emit(TokenType.Equal);
							RemoveWhitespace();
							break;
						// '!' is accepted only as part of "!=".
						case '!':
							Reader.Read();
							int bang = Reader.Peek();
							if(bang == '=')
							{
								mightBeUnaryMinus = true;
								Reader.Read();
								Emit(TokenType.Different);
								RemoveWhitespace();
							}
							else
							{
								throw new InvalidDataException($"Found '{(bang == -1 ? "EOI" : ((char)bang).ToString())}', expected '=' on line {Reader.Line}, column {Reader.Column}");
							}
							break;
						case '>':
							Reader.Read();
							int gt = Reader.Peek();
							mightBeUnaryMinus = true;
							if(gt == '=')
							{
								Emit(TokenType.GreaterEqual);
								Reader.Read();
							}
							else
							{
								Emit(TokenType.Greater);
							}
							RemoveWhitespace();
							break;
						// "<=" gives LessEqual, "<>" gives Different and "<->" gives DoubleArrow;
						// "<-" without '>' splits into Less and Minus, so "a<-1" gives a, Less,
						// Minus, 1.
						case '<':
							Reader.Read();
							int lt = Reader.Peek();
							mightBeUnaryMinus = true;
							if(lt == '=')
							{
								Emit(TokenType.LessEqual);
								Reader.Read();
							}
							else if(lt == '>')
							{
								Emit(TokenType.Different);
								Reader.Read();
							}
							else if(lt == '-')
							{
								Reader.Read();
								lt = Reader.Peek();
								if(lt == '>')
								{
									Emit(TokenType.DoubleArrow);
									Reader.Read();
								}
								else
								{
									Emit(TokenType.Less);
									Emit(TokenType.Minus);
								}
								
							}
							else
							{
								Emit(TokenType.Less);
							}
							RemoveWhitespace();
							break;
						case '≤':
							mightBeUnaryMinus = true;
							Reader.Read();
							Emit(TokenType.LessEqual);
							RemoveWhitespace();
							break;
						case '≥':
							mightBeUnaryMinus = true;
							Reader.Read();
							Emit(TokenType.GreaterEqual);
							RemoveWhitespace();
							break;
						case '⌈':
							mightBeUnaryMinus = false;
							++ceilings;
							Reader.Read();
							Emit(TokenType.StartCeiling);
							RemoveWhitespace();
							break;
						case '⌉':
							// A closer without an opener fails at once; an opener that is never
							// closed is caught at end of input.
							--ceilings;
							if(ceilings < 0)
								throw new InvalidDataException($"Unmatched '⌉' found on line {Reader.Line}, column {Reader.Column}");
							Reader.Read();
							Emit(TokenType.EndCeiling);
							RemoveWhitespace();
							break;
						case '⌊':
							mightBeUnaryMinus = false;
							++floors;
							Reader.Read();
							Emit(TokenType.StartFloor);
							RemoveWhitespace();
							break;
						case '⌋':
							--floors;
							if(floors < 0)
								throw new InvalidDataException($"Unmatched '⌋' found on line {Reader.Line}, column {Reader.Column}");
							Reader.Read();
							Emit(TokenType.EndFloor);
							RemoveWhitespace();
							break;
						case '⊆':
							mightBeUnaryMinus = true;
							Reader.Read();
							Emit(TokenType.SubsetOfEqual);
							RemoveWhitespace();
							break;
						case '⊇':
							mightBeUnaryMinus = true;
							Reader.Read();
							Emit(TokenType.SupersetOfEqual);
							RemoveWhitespace();
							break;
						case '⊂':
							mightBeUnaryMinus = true;
							Reader.Read();
							Emit(TokenType.SubsetOf);
							RemoveWhitespace();
							break;
						case '⊃':
							mightBeUnaryMinus = true;
							Reader.Read();
							Emit(TokenType.SupersetOf);
							RemoveWhitespace();
							break;
						case '\\':
						case '∖':
							mightBeUnaryMinus = true;
							Reader.Read();
							Emit(TokenType.SetMinus);
							RemoveWhitespace();
							break;
						// End of input ends the statement only if no bracket is open and no
						// operand is still pending.
						case -1:
							if(indexers > 0)
								throw new InvalidDataException($"Unmatched '[' found on line {Reader.Line}, column {Reader.Column}");
							if(parentheses > 0)
								throw new InvalidDataException($"Unmatched '(' found on line {Reader.Line}, column {Reader.Column}");
							if(sets > 0)
								throw new InvalidDataException($"Unmatched '{{' found on line {Reader.Line}, column {Reader.Column}");
							if(ceilings > 0)
								throw new InvalidDataException($"Unmatched '⌈' found on line {Reader.Line}, column {Reader.Column}");
							if(floors > 0)
								throw new InvalidDataException($"Unmatched '⌊' found on line {Reader.Line}, column {Reader.Column}");
							if(mightBeUnaryMinus)
								throw new InvalidDataException($"No argument found on line {Reader.Line}, column {Reader.Column}");
							return;
						// The newline is consumed, and the statement continues if a bracket is
						// open or an operand is pending, so "x := a +" followed by "b" on the next
						// line forms one statement.
						case '\n':
							Reader.Read();

							if(parentheses > 0 || indexers > 0 || floors > 0 || ceilings > 0 || sets > 0 || mightBeUnaryMinus)
								continue;

							return;
						// A "//" comment is skipped up to, but not including, the '\n', so the
						// '\n' case still decides whether the statement ends.
						case '/': //Comment or Div
							Reader.Read();
							if(Reader.Peek() == '/')
							{ //It's a comment
								while(true)
								{
									Reader.Read();
									int o = Reader.Peek();
									if(o == '\n' || o == -1)
										break;
								}
								break;
							}
							else
							{ //It's a Div
								Emit(TokenType.Div);
								mightBeUnaryMinus = true;
							}
							RemoveWhitespace();
							break;
						case '÷': //Div
						case '∕':
							mightBeUnaryMinus = true;
							Reader.Read();
							Emit(TokenType.Div);
							RemoveWhitespace();
							break;
						case '−':
						case '-':
							mightBeUnaryMinus = true;
							Reader.Read();
							Emit(TokenType.Minus);
							RemoveWhitespace();
							break;
						case '×': //Mult
						case '*':
						case '∗':
							mightBeUnaryMinus = true;
							Reader.Read();
							Emit(TokenType.Mult);
							RemoveWhitespace();
							break;
						case '∧':
							mightBeUnaryMinus = true;
							Reader.Read();
							Emit(TokenType.LogicalAnd);
							RemoveWhitespace();
							break;
						case '∨':
							mightBeUnaryMinus = true;
							Reader.Read();
							Emit(TokenType.LogicalOr);
							RemoveWhitespace();
							break;
						case '%':
							mightBeUnaryMinus = true;
							Reader.Read();
							Emit(TokenType.Remainder);
							RemoveWhitespace();
							break;
						case ':': //Assignment, =, otherwise error
							Reader.Read();
							// Read, not Peek, so the character after ':' is consumed whether or
							// not it is '='.
							int next = Reader.Read();
							if(next == '=')
							{
								mightBeUnaryMinus = true;
								Emit(TokenType.Assignment);
								RemoveWhitespace();
							}
							else
							{
								throw new InvalidDataException($"Found '{(next == -1 ? "EOI" : ((char)next).ToString())}', expected '=' on line {Reader.Line}, column {Reader.Column}");
							}
							break;
						case '≔': //=
							mightBeUnaryMinus = true;
							Reader.Read();
							Emit(TokenType.Assignment);
							RemoveWhitespace();
							break;
						case '∞':
							mightBeUnaryMinus = false;
							Reader.Read();
							Emit(TokenType.Infinity);
							RemoveWhitespace();
							break;
						case '≠':
							mightBeUnaryMinus = true;
							Reader.Read();
							Emit(TokenType.Different);
							RemoveWhitespace();
							break;
						case '¬':
							mightBeUnaryMinus = true;
							Reader.Read();
							Emit(TokenType.LogicalNot);
							RemoveWhitespace();
							break;
						case '∪':
							mightBeUnaryMinus = true;
							Reader.Read();
							Emit(TokenType.Union);
							RemoveWhitespace();
							break;
						case '∩':
							mightBeUnaryMinus = true;
							Reader.Read();
							Emit(TokenType.Intersection);
							RemoveWhitespace();
							break;
						case '∈':
							mightBeUnaryMinus = true;
							Reader.Read();
							Emit(TokenType.ElementOf);
							RemoveWhitespace();
							break;
						case '∉':
							mightBeUnaryMinus = true;
							Reader.Read();
							Emit(TokenType.NotElementOf);
							RemoveWhitespace();
							break;
						// A '.' reached here, including the one in "a.b", is a MemberAccessor;
						// ".." is Range. In both cases an operand must follow.
						case '.':
							Reader.Read();
							int w = Reader.Peek();
							mightBeUnaryMinus = true;
							if(w == '.')
							{
								Emit(TokenType.Range);
								Reader.Read();
							}
							else
							{
								Emit(TokenType.MemberAccessor);
							}
							RemoveWhitespace();
							break;
						case '(':
							mightBeUnaryMinus = false;
							++parentheses;
							Reader.Read();
							Emit(TokenType.StartGroup);
							RemoveWhitespace();
							break;
						case ')':
							--parentheses;
							if(parentheses < 0)
								throw new InvalidDataException($"Unmatched ')' found on line {Reader.Line}, column {Reader.Column}");
							Reader.Read();
							Emit(TokenType.EndGroup);
							RemoveWhitespace();
							break;
						case '[':
							mightBeUnaryMinus = false;
							++indexers;
							Reader.Read();
							Emit(TokenType.StartIndexer);
							RemoveWhitespace();
							break;
						case ']':
							--indexers;
							if(indexers < 0)
								throw new InvalidDataException($"Unmatched ']' found on line {Reader.Line}, column {Reader.Column}");
							Reader.Read();
							Emit(TokenType.EndIndexer);
							RemoveWhitespace();
							break;
						// Braces with only spaces or tabs between them form a single EmptySet
						// token; otherwise a set opens and the sets counter is raised.
						case '{':
							mightBeUnaryMinus = false;
							Reader.Read();
							RemoveWhitespace();
							if(Reader.Peek() == '}')
							{
								Emit(TokenType.EmptySet);
								Reader.Read();
								RemoveWhitespace();
							}
							else
							{
								Emit(TokenType.StartSet);
								++sets;
							}
							break;
						case '}':
							--sets;
							if(sets < 0)
								throw new InvalidDataException($"Unmatched '}}' found on line {Reader.Line}, column {Reader.Column}");
							Reader.Read();
							Emit(TokenType.EndSet);
							RemoveWhitespace();
							break;
						case ',':
							mightBeUnaryMinus = true;
							Reader.Read();
							Emit(TokenType.EndArgument);
							RemoveWhitespace();
							break;
						case '↔':
							mightBeUnaryMinus = true;
							Reader.Read();
							Emit(TokenType.DoubleArrow);
							RemoveWhitespace();
							break;
						case '+':
							mightBeUnaryMinus = true;
							Reader.Read();
							Emit(TokenType.Plus);
							RemoveWhitespace();
							break;
						default:
							throw new InvalidDataException($"Found '{(Reader.Peek() == -1 ? "EOI" : ((char)Reader.Peek()).ToString())}', on line {Reader.Line}, column {Reader.Column}");
					}
				}
				else
				{
					// A word is an operand, so the statement may end after it.
					mightBeUnaryMinus = false;

					// Keywords map to fixed tokens; "foreach" expands to For, Each and "elsif" to
					// Else, If. Any other word becomes an integer, a float or an identifier.
					switch(identifier)
					{
						case "∅":
							Emit(TokenType.EmptySet);
							break;
						case "for":
							Emit(TokenType.For);
							break;
						case "else":
							Emit(TokenType.Else);
							break;
						case "if":
							Emit(TokenType.If);
							break;
						case "while":
							Emit(TokenType.While);
							break;
						case "return":
							Emit(TokenType.Return);
							break;
						case "to":
							Emit(TokenType.To);
							break;
						case "and":
							Emit(TokenType.LogicalAnd);
							break;
						case "or":
							Emit(TokenType.LogicalOr);
							break;
						case "not":
							Emit(TokenType.LogicalNot);
							break;
						case "infinity":
							Emit(TokenType.Infinity);
							break;
						case "nil":
							Emit(TokenType.Nil);
							break;
						case "repeat":
							Emit(TokenType.Repeat);
							break;
						case "until":
							Emit(TokenType.Until);
							break;
						case "downto":
							Emit(TokenType.Downto);
							break;
						case "swap":
							Emit(TokenType.Swap);
							break;
						case "each":
							Emit(TokenType.Each);
							break;
						case "then":
							Emit(TokenType.Then);
							break;
						case "foreach":
							Emit(TokenType.For);
							Emit(TokenType.Each);
							break;
						case "print":
							Emit(TokenType.Print);
							break;
						case "elsif":
							Emit(TokenType.Else);
							Emit(TokenType.If);
							break;
						default:
							//Maybe it's a number
							if(TryEmitInteger(identifier) || TryEmitFloat(identifier))
								break;
							//Maaaybe it's an identifier
							Emit(new IdentifierToken(identifier));
							break;
					}
					
					// ReadNumber consumed a dot after the number; a following '.' completes a
					// range, so "1..n" gives Integer, Range, Identifier. An operand must follow
					// either token.
					if(readMemberAccessor)
					{
						int peek = Reader.Peek();
						if(peek == '.')
						{
							Emit(TokenType.Range);
							Reader.Read();
							RemoveWhitespace();
						}
						else
						{
							Emit(TokenType.MemberAccessor);
							RemoveWhitespace();
						}
						mightBeUnaryMinus = true;
					}

				}
			}
		}
	}
}
