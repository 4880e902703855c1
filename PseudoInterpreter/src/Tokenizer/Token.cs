/*
 * Defines lexer tokens: a base Token carries only a TokenType, while IdentifierToken, IntegerToken
 * and FloatToken add a string, BigInteger or double payload. The constructors are internal, so
 * tokens are created only inside this assembly, and private setters keep every property from being
 * reassigned outside its class.
 */
using System;

namespace PseudoInterpreter.Tokenizer
{
    /// <summary>
    /// A token that holds a TokenType
    /// </summary>
    public class Token
    {
        /// <summary>Gets or sets the type.</summary>
        /// <value>The type.</value>
        public TokenType TokenType
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Token"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        internal Token(TokenType type)
        {
            TokenType = type;
        }

        public static implicit operator Token(TokenType type)
        {
            // The three types that need a payload are refused, because a plain Token has no place
            // for the value; callers must construct the matching subclass instead.
            if (type == TokenType.ConstantDouble || type == TokenType.ConstantInteger || type == TokenType.Identifier)
                throw new InvalidCastException("Cannot convert this tokenType");
            return new Token(type);
        }

        /// <summary>
        /// Returns only the type and drops any payload a subclass carries; a null token throws
        /// NullReferenceException here.
        /// </summary>
        public static explicit operator TokenType(Token token)
        {
            return token.TokenType;
        }
    }

    public sealed class IdentifierToken : Token
    {
        public string Value
        {
            get;
            private set;
        }

        internal IdentifierToken(string value)
            : base(TokenType.Identifier)
        {
            Value = value;
        }
    }

    public sealed class IntegerToken : Token
    {
        public System.Numerics.BigInteger Value
        {
            get;
            private set;
        }

        internal IntegerToken(System.Numerics.BigInteger value)
            : base(TokenType.ConstantInteger)
        {
            Value = value;
        }
    }

    public sealed class FloatToken : Token
    {
        public double Value
        {
            get;
            private set;
        }

        internal FloatToken(double value)
            : base(TokenType.ConstantDouble)
        {
            Value = value;
        }
    }
}
