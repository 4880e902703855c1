/*
 * Represents a finite floating-point number in the interpreter and supplies its arithmetic,
 * comparison, truthiness and equality against other providers. Each binary operation checks the
 * exact runtime type of the other operand's provider (float, integer or special NaN/infinity
 * constant) and picks a branch. Integer operands are converted to double, except in comparison and
 * remainder, which work on the truncated BigInteger part. Results come out as lazily enumerated
 * Result sequences, and computed doubles go through SanitizeDouble, which turns NaN and infinities
 * into shared special constants. Equality and hashing treat an integral float like the integer of
 * the same value.
 */
using PseudoInterpreter.Recursive;
using System;
using System.Collections.Generic;
using System.Numerics;
namespace PseudoInterpreter.Interpreter
{
    /// <summary>
    /// Value is readonly, and every operation builds a new provider or returns a shared constant
    /// instead of changing this one.
    /// </summary>
    [System.ComponentModel.ImmutableObject(true)]
    public sealed class FloatConstantProvider : Provider, IMathProvider
    {
        /// <summary>
        /// When built through SanitizeDouble this is finite, because non-finite results become
        /// special constants instead.
        /// </summary>
        public readonly double Value;

        internal FloatConstantProvider(double value) =>
            this.Value = value;

        /// <summary>
        /// Logical not, not arithmetic negation (Opposite does that): 0.0 and -0.0 yield One, and
        /// any other value yields Zero.
        /// </summary>
        public override IEnumerable<Result<Provider>> Negate(AstInterpreter ai, ReferenceValue thisReference)
        {
            yield return this.Value == 0.0 ? Constants.One : Constants.Zero;
            yield break;
        }

        /// <summary>
        /// Agrees with Negate: only a value equal to 0.0 counts as false.
        /// </summary>
        public override bool IsTrue(ReferenceValue thisReference) =>
            this.Value != 0.0;

        public override IEnumerable<Result<int>> Compare(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
        {
            Provider otherProvider;
            Type type = (otherProvider = rv.Provider).GetType();
            if (type == typeof(FloatConstantProvider))
            {
                yield return this.Value.CompareTo(((FloatConstantProvider)otherProvider).Value);
            }
            if (type == typeof(IntegerConstantProvider))
            {
                // The BigInteger cast truncates toward zero, so 2.5 gives 2 and -2.5 gives -2;
                // when the truncated parts differ they alone settle the order, e.g. 2.5 against 3
                // compares 2 with 3.
                BigInteger integerPart = (BigInteger)this.Value, otherInteger = ((IntegerConstantProvider)otherProvider).Value;
                if (integerPart == otherInteger)
                {
                    double fractionPart;
                    // With equal integer parts the sign of the fraction decides: 2.5 against 2
                    // leaves 0.5 and is GREATER, and -2.5 against -2 leaves -0.5 and is LESS.
                    if ((fractionPart = this.Value - Math.Truncate(this.Value)) == 0) //zero fractional part
                    {
                        yield return EQUAL;
                    }
                    if (fractionPart < 0)
                    {
                        yield return LESS;
                    }
                    yield return GREATER;
                }
                else
                {
                    yield return integerPart.CompareTo(otherInteger);
                }
            }
            if (type == typeof(SpecialConstantProvider))
            {
                SpecialConstantProvider specialProvider = (SpecialConstantProvider)otherProvider;
                // NaN has no ordering against any value.
                if (specialProvider.IsNaN)
                {
                    yield return INCOMPARABLE;
                }
                // Sign set means positive infinity, which every finite double is below.
                if (specialProvider.Sign)
                {
                    yield return LESS;
                }
                yield return GREATER;
            }
            yield return INCOMPARABLE;
        }

        public IEnumerable<Result<Provider>> Add(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
        {
            Provider otherProvider;
            Type type = (otherProvider = rv.Provider).GetType();
            if(type == typeof(FloatConstantProvider))
            {
                yield return SanitizeDouble(this.Value + ((FloatConstantProvider)otherProvider).Value);
            }
            else if(type == typeof(IntegerConstantProvider))
            {
                // A BigInteger too large for a double converts to an infinity, which
                // SanitizeDouble then maps to the special constant.
                yield return SanitizeDouble(this.Value + (double)((IntegerConstantProvider)otherProvider).Value);
            }
            else if(type == typeof(SpecialConstantProvider))
            {
                // A finite number plus an infinity is that infinity, and plus NaN is NaN, so the
                // special operand itself is the result.
                yield return rv.Provider;
            }
            throw new InvalidOperationException();
        }

        public IEnumerable<Result<Provider>> Subtract(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
        {
            Provider otherProvider;
            Type type = (otherProvider = rv.Provider).GetType();
            if(type == typeof(FloatConstantProvider))
            {
                yield return SanitizeDouble(this.Value - ((FloatConstantProvider)otherProvider).Value);
            }
            else if(type == typeof(IntegerConstantProvider))
            {
                yield return SanitizeDouble(this.Value - (double)((IntegerConstantProvider)otherProvider).Value);
            }
            if(type == typeof(SpecialConstantProvider))
            {
                SpecialConstantProvider specialProvider = (SpecialConstantProvider)otherProvider;
                if (specialProvider.IsNaN) //all operations with NaN are NaN
                {
                    yield return rv.Provider;
                }
                // Subtracting positive infinity (Sign set) gives negative infinity and the
                // reverse, e.g. 5 minus positive infinity is negative infinity.
                yield return specialProvider.Sign ? Constants.NegativeInfinity : Constants.PositiveInfinity;
            }
            throw new InvalidOperationException();
        }

        public IEnumerable<Result<Provider>> Multiply(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
        {
            Provider otherProvider;
            Type type = (otherProvider = rv.Provider).GetType();
            if (type == typeof(FloatConstantProvider))
            {
                yield return SanitizeDouble(this.Value * ((FloatConstantProvider)otherProvider).Value);
            }
            if (type == typeof(IntegerConstantProvider))
            {
                yield return SanitizeDouble(this.Value * (double)((IntegerConstantProvider)otherProvider).Value);
            }
            else if (type == typeof(SpecialConstantProvider))
            {
                SpecialConstantProvider specialProvider = (SpecialConstantProvider)otherProvider;
                if(this.Value == 0.0 || specialProvider.IsNaN) //all operations with NaN are NaN, and zero times infinity is NaN.
                {
                    yield return Constants.NaN;
                }
                // The product's sign multiplies this value's sign by the infinity's: -2 times
                // positive infinity gives -1 * +1 = -1, so NegativeInfinity; 3 times negative
                // infinity gives +1 * -1, also NegativeInfinity. Zero was already handled above.
                int sign = (this.Value < 0 ? -1 : +1) * (specialProvider.Sign ? +1 : -1);
                yield return (sign < 0) ? Constants.NegativeInfinity : Constants.PositiveInfinity;
            }
            throw new InvalidOperationException();
        }

        public IEnumerable<Result<Provider>> Divide(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
        {
            Provider otherProvider;
            Type type = (otherProvider = rv.Provider).GetType();
            if (type == typeof(FloatConstantProvider))
            {
                // Dividing by 0.0 gives an infinity, or NaN for 0.0 / 0.0, which SanitizeDouble
                // converts to the matching constant.
                yield return SanitizeDouble(this.Value / ((FloatConstantProvider)otherProvider).Value);
            }
            if (type == typeof(IntegerConstantProvider))
            {
                yield return SanitizeDouble(this.Value / (double)((IntegerConstantProvider)otherProvider).Value);
            }
            if (type == typeof(SpecialConstantProvider))
            {
                if (((SpecialConstantProvider)otherProvider).IsNaN)
                {
                    yield return otherProvider;
                }
                yield return Constants.Zero; //Anything divided by infinity is zero.
            }
            throw new InvalidOperationException();
        }
        // % operator
        public IEnumerable<Result<Provider>> Remainder(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
        {
            Provider otherProvider;
            Type type = (otherProvider = rv.Provider).GetType();
            if (type == typeof(FloatConstantProvider))
            {
                double rvValue = ((FloatConstantProvider)otherProvider).Value;
                // The truncated quotient gives the result the dividend's sign: -7.5 % 2.0 has
                // quotient -3 and result -7.5 - (-6) = -1.5. A 0.0 divisor makes the quotient
                // infinite and the product NaN, so the result is NaN.
                double quotient = Math.Truncate(this.Value / rvValue);
                yield return SanitizeDouble(this.Value - (quotient * rvValue));
            }
            if (type == typeof(IntegerConstantProvider))
            {
                // The integer part is reduced with BigInteger remainder, then the fraction is
                // added back, e.g. 7.5 % 2 gives 1 + 0.5 = 1.5; a zero integer divisor yields NaN,
                // as a zero float divisor does.
                if (((IntegerConstantProvider)otherProvider).Value.IsZero) yield return Constants.NaN;
                BigInteger quotient = (BigInteger)this.Value % ((IntegerConstantProvider)otherProvider).Value;
                yield return SanitizeDouble((double)quotient + (this.Value - Math.Truncate(this.Value)));
            }
            if (type == typeof(SpecialConstantProvider))
            {
                // Any special divisor, NaN or either infinity, gives NaN.
                yield return Constants.NaN;
            }
            throw new InvalidOperationException();
        }

        public IEnumerable<Result<Provider>> Increment(AstInterpreter ai, ReferenceValue thisReference)
        {
            // At magnitudes beyond 2^53 adding 1.0 can leave the double unchanged.
            yield return SanitizeDouble(this.Value + 1.0);
            yield break;
        }

        public IEnumerable<Result<Provider>> Decrement(AstInterpreter ai, ReferenceValue thisReference)
        {
            yield return SanitizeDouble(this.Value - 1.0);
            yield break;
        }

        public IEnumerable<Result<Provider>> Opposite(AstInterpreter ai, ReferenceValue thisReference)
        {
            yield return SanitizeDouble(-this.Value);
            yield break;
        }

        public IEnumerable<Result<Provider>> Ceiling(AstInterpreter ai, ReferenceValue thisReference)
        {
            // Math.Ceiling returns an integral double, so the BigInteger cast is exact: 2.1 gives
            // 3 and -2.1 gives -2. The cast throws OverflowException for NaN or infinity, which a
            // sanitized value never holds.
            yield return new IntegerConstantProvider((BigInteger)Math.Ceiling(this.Value));
            yield break;
        }

        public IEnumerable<Result<Provider>> Floor(AstInterpreter ai, ReferenceValue thisReference)
        {
            // Rounds toward negative infinity: 2.9 gives 2 and -2.1 gives -3.
            yield return new IntegerConstantProvider((BigInteger)Math.Floor(this.Value));
            yield break;
        }

        /// <summary>
        /// Integral values hash through BigInteger, the type of an integer constant's Value, and
        /// fractional values hash as plain doubles.
        /// </summary>
        public override int GetHashCode()
        {
            //1.0 == 1, both must have same hashcode.
            return Math.Truncate(this.Value) == this.Value ? ((BigInteger)this.Value).GetHashCode() : this.Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // obj must not be null, because GetType is called on it before any check.
            Type type = obj.GetType();
            if (type == typeof(FloatConstantProvider))
            {
                // double.Equals treats NaN as equal to itself and 0.0 as equal to -0.0.
                return this.Value.Equals(((FloatConstantProvider)obj).Value);
            }
            if (type == typeof(IntegerConstantProvider))
            {
                // The truncation check comes first, so 2.5 never equals an integer, while 2.0
                // equals the integer 2.
                return Math.Truncate(this.Value) == this.Value && ((IntegerConstantProvider)obj).Value == (BigInteger)this.Value;
            }
            return false;
        }

        // Returns NaN, Positive Infinity, Negative Infinity or a new float constant
        internal static Provider SanitizeDouble(double d)
        {
            // Returning the shared constants means a non-finite result is never wrapped in a
            // FloatConstantProvider.
            if (double.IsNaN(d))
            {
                return Constants.NaN;
            }
            if (double.IsNegativeInfinity(d))
            {
                return Constants.NegativeInfinity;
            }
            if (double.IsPositiveInfinity(d))
            {
                return Constants.PositiveInfinity;
            }
            return new FloatConstantProvider(d);
        }
    }
}
