/*
 * Declares the arithmetic a value can support in the interpreter. Five binary operations take the
 * value they are called on plus a second operand `rv`. Increment, Decrement, Opposite, Ceiling and
 * Floor take only the value itself. Every operation receives the running AstInterpreter and
 * returns a sequence of Result<Provider> rather than a single value, so the outcome is only
 * reached by enumerating it.
 */
using PseudoInterpreter.Recursive;
using System.Collections.Generic;

namespace PseudoInterpreter.Interpreter
{
    public interface IMathProvider
    {
        /// <summary>
        /// `thisReference` and `rv` arrive as separate parameters, so operand order is kept.
        /// </summary>
        IEnumerable<Result<Provider>> Add(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv);
        IEnumerable<Result<Provider>> Subtract(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv);
        IEnumerable<Result<Provider>> Multiply(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv);
        IEnumerable<Result<Provider>> Divide(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv);
        IEnumerable<Result<Provider>> Remainder(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv);

        IEnumerable<Result<Provider>> Increment(AstInterpreter ai, ReferenceValue thisReference);
        IEnumerable<Result<Provider>> Decrement(AstInterpreter ai, ReferenceValue thisReference);
        IEnumerable<Result<Provider>> Opposite(AstInterpreter ai, ReferenceValue thisReference);

        IEnumerable<Result<Provider>> Ceiling(AstInterpreter ai, ReferenceValue thisReference);
        IEnumerable<Result<Provider>> Floor(AstInterpreter ai, ReferenceValue thisReference);
    }
}
