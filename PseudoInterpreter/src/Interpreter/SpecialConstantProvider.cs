/*
 * Represents the non-finite numbers (positive infinity, negative infinity and NaN) and gives them
 * comparison, truthiness and arithmetic when they are the left operand. Each binary operation
 * checks the exact runtime type of the right operand's provider. It handles integer constants,
 * float constants and other special constants; any other type ends in INCOMPARABLE or an
 * InvalidOperationException. Every method is an iterator, so no code runs until enumeration. Each
 * case yields either this instance or a shared value from Constants.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Numerics;
using PseudoInterpreter.Recursive;

namespace PseudoInterpreter.Interpreter
{
    [ImmutableObject(true)]
    internal sealed class SpecialConstantProvider : Provider, IMathProvider
    {
        /// <summary>
        /// Sign true stands for positive infinity and false for negative. In every method the IsNaN
        /// checks come before any use of Sign.
        /// </summary>
        internal readonly bool Sign, IsNaN;

        /// <summary>
        /// The parameters run isNaN then sign, the reverse of the field declaration order.
        /// </summary>
        internal SpecialConstantProvider(bool isNaN, bool sign)
        {
            Sign = sign;
            IsNaN = isNaN;
        }

        public override IEnumerable<Result<int>>
                Compare(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
        {
            var provider = rv.Provider;
            var type = provider.GetType();

            // Against any finite integer or float, NaN is incomparable, positive infinity is
            // greater and negative infinity is less; the operand's value is never read.
            if (type == typeof(IntegerConstantProvider) || type == typeof(FloatConstantProvider))
            {
                if (IsNaN)
                    yield return INCOMPARABLE;

                if (Sign)
                    yield return GREATER;

                yield return LESS;
            }

            if (type == typeof(SpecialConstantProvider))
            {
                var spec = (SpecialConstantProvider) provider;

                if (IsNaN || spec.IsNaN)
                    yield return INCOMPARABLE;

                // Equal signs compare EQUAL. Otherwise Sign decides: -inf against +inf has Sign
                // false, so it yields LESS.
                if (Sign == spec.Sign)
                    yield return EQUAL;

                if (Sign)
                    yield return GREATER;

                yield return LESS;
            }

            // Any other provider type is incomparable.
            yield return INCOMPARABLE;
        }

        public override IEnumerable<Result<Provider>> Negate(AstInterpreter ai, ReferenceValue thisReference)
        {
            // This is logical negation consistent with IsTrue: infinities are true and negate to
            // Zero, while NaN is false and negates to One.
            yield return IsNaN ? Constants.One : Constants.Zero;
        }

        public override bool IsTrue(ReferenceValue thisReference)
        {
            return !IsNaN;
        }

        public IEnumerable<Result<Provider>> Add(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
        {
            var provider = rv.Provider;
            var type = provider.GetType();

            // Adding a finite number leaves an infinity or NaN as it was, so this instance is the
            // result.
            if (type == typeof(IntegerConstantProvider) || type == typeof(FloatConstantProvider))
                yield return this;

            if (type == typeof(SpecialConstantProvider))
            {
                var spec = (SpecialConstantProvider) provider;

                if (IsNaN || spec.IsNaN)
                    yield return Constants.NaN;

                // Opposite infinities cancel to an undefined value: +inf + -inf gives NaN, while
                // equal signs keep this.
                if (Sign != spec.Sign)
                    yield return Constants.NaN;

                yield return this;
            }

            // This is reached for a non-numeric right operand. Because Add is an iterator, the
            // exception is raised during enumeration, not when Add is called.
            throw new System.InvalidOperationException();
        }

        public IEnumerable<Result<Provider>> Subtract(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
        {
            var provider = rv.Provider;
            var type = provider.GetType();

            if (type == typeof(IntegerConstantProvider) || type == typeof(FloatConstantProvider))
                yield return this;

            if (type == typeof(SpecialConstantProvider))
            {
                var spec = (SpecialConstantProvider) provider;

                if (IsNaN || spec.IsNaN)
                    yield return Constants.NaN;

                // Equal infinities subtract to NaN. Opposite signs keep the left operand: +inf -
                // -inf gives +inf.
                if (Sign == spec.Sign)
                    yield return Constants.NaN;

                yield return this;
            }

            throw new System.InvalidOperationException();
        }

        public IEnumerable<Result<Provider>> Multiply(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
        {
            var provider = rv.Provider;
            var type = provider.GetType();

            if (type == typeof(IntegerConstantProvider))
            {
                var integer = (IntegerConstantProvider) provider;

                // Infinity times zero, and NaN times anything, is NaN.
                if (integer.Value.IsZero || IsNaN)
                    yield return Constants.NaN;

                // The result sign is the product of the two signs. For -3 times +inf, sign1 is -1
                // and sign2 is 1, so c is -1 and the result is NegativeInfinity.
                int sign1 = integer.Value.Sign;
                int sign2 = Sign ? 1 : -1;
                int c = sign1 * sign2;

                yield return c < 0 ? Constants.NegativeInfinity : Constants.PositiveInfinity;
            }

            if (type == typeof(FloatConstantProvider))
            {
                var flt = (FloatConstantProvider) provider;

                // Both 0.0 and -0.0 compare equal to 0, so either one gives NaN.
                if (flt.Value == 0 || IsNaN)
                    yield return Constants.NaN;

                int sign1 = flt.Value < 0 ? -1 : 1;
                int sign2 = Sign ? 1 : -1;
                int c = sign1 * sign2;

                yield return c < 0 ? Constants.NegativeInfinity : Constants.PositiveInfinity;
            }

            if (type == typeof(SpecialConstantProvider))
            {
                var spec = (SpecialConstantProvider) provider;

                if (IsNaN || spec.IsNaN)
                    yield return Constants.NaN;

                // Like signs multiply to positive infinity and unlike signs to negative infinity.
                yield return Sign == spec.Sign ? Constants.PositiveInfinity : Constants.NegativeInfinity;
            }

            throw new System.InvalidOperationException();
        }

        public IEnumerable<Result<Provider>> Divide(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
        {
            var provider = rv.Provider;
            var type = provider.GetType();

            if (type == typeof(IntegerConstantProvider))
            {
                var integer = (IntegerConstantProvider) provider;

                // Dividing by zero, or dividing NaN, returns this unchanged, so +inf / 0 stays
                // +inf.
                if (integer.Value.IsZero || IsNaN)
                    yield return this;

                // For -inf / -2, sign1 is -1 and sign2 is -1, so c is 1 and the result is
                // PositiveInfinity.
                int sign1 = integer.Value.Sign;
                int sign2 = Sign ? 1 : -1;
                int c = sign1 * sign2;

                yield return c < 0 ? Constants.NegativeInfinity : Constants.PositiveInfinity;
            }

            if (type == typeof(FloatConstantProvider))
            {
                var flt = (FloatConstantProvider) provider;

                if (flt.Value == 0 || IsNaN)
                    yield return this;

                int sign1 = flt.Value < 0 ? -1 : 1;
                int sign2 = Sign ? 1 : -1;
                int c = sign1 * sign2;

                yield return c < 0 ? Constants.NegativeInfinity : Constants.PositiveInfinity;
            }

            // Infinity divided by infinity is undefined, and so is any NaN operand, so the result
            // is NaN regardless of signs.
            if (type == typeof(SpecialConstantProvider))
                yield return Constants.NaN;

            throw new System.InvalidOperationException();
        }

        public IEnumerable<Result<Provider>> Remainder(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
        {
            var type = rv.Provider.GetType();

            // A remainder of an infinity or NaN is undefined for every numeric right operand.
            if (type == typeof(IntegerConstantProvider) || type == typeof(FloatConstantProvider)
                || type == typeof(SpecialConstantProvider))
                yield return Constants.NaN;

            throw new System.InvalidOperationException();
        }

        /// <summary>
        /// Adding one to an infinity or NaN leaves it unchanged, and Decrement follows the same
        /// rule.
        /// </summary>
        public IEnumerable<Result<Provider>> Increment(AstInterpreter ai, ReferenceValue thisReference)
        {
            yield return this;
        }

        public IEnumerable<Result<Provider>> Decrement(AstInterpreter ai, ReferenceValue thisReference)
        {
            yield return this;
        }

        public IEnumerable<Result<Provider>> Opposite(AstInterpreter ai, ReferenceValue thisReference)
        {
            // NaN has no sign to flip. An infinity maps to the infinity of the other sign.
            if (IsNaN)
                yield return this;

            yield return Sign ? Constants.NegativeInfinity : Constants.PositiveInfinity;
        }

        /// <summary>
        /// Rounding has no effect on non-finite values, in either direction.
        /// </summary>
        public IEnumerable<Result<Provider>> Ceiling(AstInterpreter ai, ReferenceValue thisReference)
        {
            yield return this;
        }

        public IEnumerable<Result<Provider>> Floor(AstInterpreter ai, ReferenceValue thisReference)
        {
            yield return this;
        }
    }
}
