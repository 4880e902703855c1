/*
 * Adds set operations to member lookup: membership, difference, intersection, union, comparison
 * and enumeration. Each takes the running interpreter and returns its answer inside a sequence of
 * Result values.
 */
using PseudoInterpreter.Recursive;
using System;
using System.Collections.Generic;

namespace PseudoInterpreter.Interpreter
{
    public interface ISetProvider : IObjectProvider
    {
        IEnumerable<Result<Boolean>> Contains(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv);

        IEnumerable<Result<Provider>> SetDifference(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv);
        IEnumerable<Result<Provider>> Intersect(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv);
        IEnumerable<Result<Provider>> Union(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv);

        /// <summary>
        /// SetCompare yields an Int32 rather than a Boolean, so one call can report more than equal
        /// or not.
        /// </summary>
        IEnumerable<Result<Int32>> SetCompare(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv);

        /// <summary>
        /// Even obtaining the enumerator is wrapped in a Result sequence and needs the interpreter.
        /// </summary>
        IEnumerable<Result<IEnumerator<Provider>>> GetEnumerator(AstInterpreter ai, ReferenceValue thisReference);
    }
}
