/*
 * Represents an arbitrary-precision integer value for the interpreter and implements comparison,
 * truth testing and arithmetic against other constant providers. Each binary operation reads the
 * other operand's provider from its ReferenceValue, checks its exact runtime type and branches on
 * integer, float or special constants. Results are produced lazily as sequences of Result values
 * rather than returned directly. Integer-with-integer arithmetic stays in BigInteger, while a
 * float operand converts this value to double and passes the outcome through
 * FloatConstantProvider.SanitizeDouble. Value is never modified: operations yield a new provider,
 * an existing one, or a shared Constants value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Numerics;
using PseudoInterpreter.Recursive;

namespace PseudoInterpreter.Interpreter;

[ImmutableObject(true)]
public sealed class IntegerConstantProvider : Provider, IMathProvider
{
    /// <summary>
    /// The wrapped integer; it is readonly, so arithmetic below builds new providers instead of
    /// changing it.
    /// </summary>
    public readonly BigInteger Value;

    public IntegerConstantProvider(BigInteger integer)
    {
        Value = integer;
    }

    /// <summary>
    /// Compares this integer with the other operand's provider, yielding EQUAL, LESS, GREATER,
    /// INCOMPARABLE or, when both are integers, the signed result of BigInteger.CompareTo.
    /// </summary>
    public override IEnumerable<Result<int>> Compare(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
    {
        var provider = rv.Provider;
        var type = provider.GetType();
        if (type == typeof(IntegerConstantProvider))
            yield return Value.CompareTo(((IntegerConstantProvider)provider).Value);
        if (type == typeof(FloatConstantProvider))
        {
            double dbl = ((FloatConstantProvider)provider).Value;
            // Casting the double to BigInteger truncates toward zero, so 2.5 becomes 2 and -2.5
            // becomes -2; the integer parts are compared first.
            BigInteger bi = (BigInteger)dbl;
            if (Value == bi)
            {
                // When the integer parts match, the fractional part decides: for Value 2 against
                // 2.5, diff is 0.5 and LESS is yielded; for Value -2 against -2.5, diff is -0.5
                // and GREATER is yielded.
                double diff = dbl - Math.Truncate(dbl);
                if (diff == 0) yield return EQUAL;
                if (diff < 0) yield return GREATER;
                yield return LESS;
            }
            else
                yield return Value.CompareTo(bi);
        }

        if (type == typeof(SpecialConstantProvider))
        {
            SpecialConstantProvider sp = (SpecialConstantProvider)provider;
            // A NaN special constant cannot be ordered against a number.
            if (sp.IsNaN) yield return INCOMPARABLE;
            if (sp.Sign) yield return LESS;
            yield return GREATER;
        }

        yield return INCOMPARABLE;
    }

    public override IEnumerable<Result<Provider>> Negate(AstInterpreter ai, ReferenceValue thisReference)
    {
        // Logical negation: zero yields One and any nonzero value yields Zero, matching IsTrue
        // below.
        yield return Value.IsZero ? Constants.One : Constants.Zero;
    }

    public override bool IsTrue(ReferenceValue thisReference)
    {
        // Any nonzero integer counts as true.
        return !Value.IsZero;
    }

    public IEnumerable<Result<Provider>> Add(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
    {
        var provider = rv.Provider;
        var type = provider.GetType();
        if (type == typeof(FloatConstantProvider))
            yield return FloatConstantProvider.SanitizeDouble(
                (double)Value + ((FloatConstantProvider)provider).Value);
        if (type == typeof(IntegerConstantProvider))
            yield return new IntegerConstantProvider(Value + ((IntegerConstantProvider)provider).Value);
        else if (type == typeof(SpecialConstantProvider))
        {
            // Adding a finite integer to a special constant yields that special constant
            // unchanged.
            yield return rv.Provider;
        }

        throw new InvalidOperationException();
    }

    public IEnumerable<Result<Provider>> Subtract(AstInterpreter ai, ReferenceValue thisReference,
        ReferenceValue rv)
    {
        var provider = rv.Provider;
        var type = provider.GetType();
        if (type == typeof(IntegerConstantProvider))
            yield return new IntegerConstantProvider(Value - ((IntegerConstantProvider)provider).Value);
        if (type == typeof(FloatConstantProvider))
            yield return FloatConstantProvider.SanitizeDouble(
                (double)Value - ((FloatConstantProvider)provider).Value);
        if (type == typeof(SpecialConstantProvider))
        {
            var sp = (SpecialConstantProvider)provider;
            if (sp.IsNaN)
            {
                yield return rv.Provider;
            }

            // For a non-NaN special operand, the infinity chosen depends only on its Sign flag.
            yield return sp.Sign ? Constants.NegativeInfinity : Constants.PositiveInfinity;
        }

        throw new InvalidOperationException();
    }

    public IEnumerable<Result<Provider>> Multiply(AstInterpreter ai, ReferenceValue thisReference,
        ReferenceValue rv)
    {
        var provider = rv.Provider;
        var type = provider.GetType();
        if (type == typeof(IntegerConstantProvider))
            yield return new IntegerConstantProvider(Value * ((IntegerConstantProvider)provider).Value);
        if (type == typeof(FloatConstantProvider))
            yield return FloatConstantProvider.SanitizeDouble(
                (double)Value * ((FloatConstantProvider)provider).Value);
        if (type == typeof(SpecialConstantProvider))
        {
            var sp = (SpecialConstantProvider)provider;
            // A zero integer or a NaN operand yields NaN.
            if (Value.IsZero || sp.IsNaN) yield return Constants.NaN;
            // mul combines this value's sign with the special operand's Sign flag, counted as 1
            // when set and -1 when clear; a negative product selects negative infinity, so Value 3
            // with Sign clear gives 1 * -1 = -1 and NegativeInfinity.
            int mul = Value.Sign * (sp.Sign ? 1 : -1);
            yield return mul < 0 ? Constants.NegativeInfinity : Constants.PositiveInfinity;
        }

        throw new InvalidOperationException();
    }

    public IEnumerable<Result<Provider>> Divide(AstInterpreter ai, ReferenceValue thisReference,
        ReferenceValue rv)
    {
        var provider = rv.Provider;
        var type = provider.GetType();
        if (type == typeof(IntegerConstantProvider))
        {
            BigInteger divisor = ((IntegerConstantProvider)provider).Value;
            // Integer division by zero does not throw here: 0/0 yields NaN, a positive dividend
            // yields positive infinity and a negative one negative infinity, then yield break ends
            // the sequence.
            if (divisor.IsZero)
            {
                if (Value.IsZero) yield return Constants.NaN;
                if (Value > 0) yield return Constants.PositiveInfinity;
                yield return Constants.NegativeInfinity;
                yield break;
            }

            // BigInteger division truncates toward zero, so -7 / 2 yields -3.
            yield return new IntegerConstantProvider(Value / divisor);
        }

        if (type == typeof(FloatConstantProvider))
            yield return FloatConstantProvider.SanitizeDouble(
                (double)Value / ((FloatConstantProvider)provider).Value);
        if (type == typeof(SpecialConstantProvider))
        {
            if (((SpecialConstantProvider)provider).IsNaN)
            {
                yield return provider;
            }

            // A finite integer divided by a non-NaN special constant yields Zero.
            yield return Constants.Zero;
        }

        throw new InvalidOperationException();
    }

    public IEnumerable<Result<Provider>> Remainder(AstInterpreter ai, ReferenceValue thisReference,
        ReferenceValue rv)
    {
        var provider = rv.Provider;
        var type = provider.GetType();
        if (type == typeof(IntegerConstantProvider))
        {
            BigInteger divisor = ((IntegerConstantProvider)provider).Value;
            // A zero divisor yields NaN.
            if (divisor.IsZero) yield return Constants.NaN;
            // BigInteger % takes the sign of the dividend, so -7 % 2 yields -1.
            yield return new IntegerConstantProvider(Value % divisor);
        }

        if (type == typeof(FloatConstantProvider))
        {
            double dbl = ((FloatConstantProvider)provider).Value;
            // The float remainder is Value minus the truncated quotient times the divisor: Value 7
            // with 2.5 gives quotient 2.8, truncated to 2, and remainder 7 - 5 = 2.
            double div = Math.Truncate((double)Value / dbl);
            yield return FloatConstantProvider.SanitizeDouble((double)Value - div * dbl);
        }

        if (type == typeof(SpecialConstantProvider))
            yield return Constants.NaN;
        throw new InvalidOperationException();
    }

    public IEnumerable<Result<Provider>> Increment(AstInterpreter ai, ReferenceValue thisReference)
    {
        // Increment and Decrement wrap a new BigInteger, which grows as needed instead of
        // overflowing.
        yield return new IntegerConstantProvider(Value + 1);
    }

    public IEnumerable<Result<Provider>> Decrement(AstInterpreter ai, ReferenceValue thisReference)
    {
        yield return new IntegerConstantProvider(Value - 1);
    }

    public IEnumerable<Result<Provider>> Opposite(AstInterpreter ai, ReferenceValue thisReference)
    {
        yield return new IntegerConstantProvider(-Value);
    }

    public IEnumerable<Result<Provider>> Ceiling(AstInterpreter ai, ReferenceValue thisReference)
    {
        // An integer is already whole, so Ceiling and Floor yield this instance.
        yield return this;
    }

    public IEnumerable<Result<Provider>> Floor(AstInterpreter ai, ReferenceValue thisReference)
    {
        yield return this;
    }

    public override int GetHashCode() => Value.GetHashCode();

    /// <summary>
    /// Equality crosses types: a float equals this integer when it has no fractional part and its
    /// truncated value matches, so 3.0 equals 3 but 3.5 does not.
    /// </summary>
    public override bool Equals(object obj)
    {
        Type t = obj.GetType();
        if (t == typeof(IntegerConstantProvider))
        {
            return Value.Equals(((IntegerConstantProvider)obj).Value);
        }

        if (t == typeof(FloatConstantProvider))
        {
            double fval = ((FloatConstantProvider)obj).Value;
            if (Math.Truncate(fval) != fval) return false;
            return Value == (BigInteger)fval;
        }

        return false;
    }

    /// <summary>
    /// These conversions map 0 and 1 to the shared Constants.Zero and Constants.One instances and
    /// allocate a new provider for any other value.
    /// </summary>
    public static implicit operator IntegerConstantProvider(long value)
    {
        if (value == 0) return Constants.Zero;
        if (value == 1) return Constants.One;
        return new IntegerConstantProvider(value);
    }

    public static implicit operator IntegerConstantProvider(int value)
    {
        if (value == 0) return Constants.Zero;
        if (value == 1) return Constants.One;
        return new IntegerConstantProvider(value);
    }

    public static implicit operator IntegerConstantProvider(BigInteger value)
    {
        if (value == 0) return Constants.Zero;
        if (value == 1) return Constants.One;
        return new IntegerConstantProvider(value);
    }

    public static implicit operator IntegerConstantProvider(bool value)
    {
        // true converts to One and false to Zero, the same values Negate produces.
        return value ? Constants.One : Constants.Zero;
    }
}
