using System.Collections.Generic;

namespace PseudoInterpreter.Interpreter
{
    using Recursive;

    /// <summary>
    /// Base abstract class that represents an object's provider that handles unary or binary operations on the object.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public abstract class Provider
    {
        /// <summary>
        /// INCOMPARABLE is 2, outside the -1..1 ordering range, so it can never be mistaken for
        /// LESS, EQUAL or GREATER.
        /// </summary>
        protected const int INCOMPARABLE = 2;
        protected const int EQUAL = 0;
        protected const int LESS = -1;
        protected const int GREATER = 1;
        /// <summary>
        /// SUBSET and SUPERSET reuse the LESS and GREATER codes, so set inclusion is reported
        /// through the same Compare result.
        /// </summary>
        protected const int SUBSET = -1;
        protected const int SUPERSET = 1;

        /// <summary>
        /// Return if a value inside a reference is "true"
        /// </summary>
        /// <param name="thisReference"></param>
        public abstract bool IsTrue(ReferenceValue thisReference);

        /// <summary>
        /// Compare two object, return value indicating their relation with: EQUAL, GREATER, LESS or INCOMPARABLE
        /// </summary>
        /// <param name="ai"></param>
        /// <param name="thisReference"></param>
        /// <param name="rv"></param>
        public virtual IEnumerable<Result<int>> Compare(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
        {
            // The default treats values as equal only when both share this exact provider
            // instance, so singleton providers compare equal to themselves. Providers with real
            // ordering must override this.
            if (this == rv.Provider)
            {
                yield return EQUAL;
            }

            else
            {
                yield return INCOMPARABLE;
            }
        }

        /// <summary>
        /// Negate object
        /// </summary>
        /// <param name="ai"></param>
        /// <param name="thisReference"></param>
        public virtual IEnumerable<Result<Provider>> Negate(AstInterpreter ai, ReferenceValue thisReference)
        {
            // The default negation is logical: a true value becomes Zero and a false value becomes
            // One.
            yield return IsTrue(thisReference) ? Constants.Zero : Constants.One;
        }
    }
}
