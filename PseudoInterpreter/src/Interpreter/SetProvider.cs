/*
 * Implements the interpreter's set value: a provider holding a hash set of other providers behind
 * a read-only wrapper whose mutating members throw NotSupportedException. Difference,
 * intersection, union and comparison accept another set or an array as the right operand.
 * Difference, intersection and union copy the receiver's elements into a new HashSet, apply the
 * library operation and wrap the result in a fresh SetProvider. Each operation is an iterator
 * yielding one Result, so its body, including type checks and exceptions, runs only when the
 * caller enumerates it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PseudoInterpreter.Recursive;

namespace PseudoInterpreter.Interpreter
{
    #region ReadOnlySet
    /// <summary>
    /// View over an ISet: queries forward to the wrapped set, and every mutating member throws. The
    /// set is held by reference, so changes made through the original object stay visible here.
    /// </summary>
    public sealed class ReadOnlySet<T> : ISet<T>, IReadOnlyCollection<T>
    {
        private ISet<T> set;
        public ReadOnlySet(ISet<T> set)
        {
            this.set = set;
        }
        public bool Add(T item)
        => throw new NotSupportedException();

        public void ExceptWith(IEnumerable<T> other)
        => throw new NotSupportedException();

        public void IntersectWith(IEnumerable<T> other)
        => throw new NotSupportedException();

        public bool IsProperSubsetOf(IEnumerable<T> other)
        => set.IsProperSubsetOf(other);

        public bool IsProperSupersetOf(IEnumerable<T> other)
        => set.IsProperSupersetOf(other);

        public bool IsSubsetOf(IEnumerable<T> other)
        => set.IsSubsetOf(other);

        public bool IsSupersetOf(IEnumerable<T> other)
        => set.IsSupersetOf(other);

        public bool Overlaps(IEnumerable<T> other)
        => set.Overlaps(other);

        public bool SetEquals(IEnumerable<T> other)
        => set.SetEquals(other);

        public void SymmetricExceptWith(IEnumerable<T> other)
        => throw new NotSupportedException();

        public void UnionWith(IEnumerable<T> other)
        => throw new NotSupportedException();

        /// <summary>
        /// Explicit implementation is required because ISet&lt;T&gt;.Add returns bool while
        /// ICollection&lt;T&gt;.Add returns void; both throw.
        /// </summary>
        void ICollection<T>.Add(T item)
        => throw new NotSupportedException();

        public void Clear()
        => throw new NotSupportedException();

        public bool Contains(T item)
        => set.Contains(item);

        public void CopyTo(T[] array, int arrayIndex)
        => set.CopyTo(array, arrayIndex);

        public int Count => set.Count;

        public bool IsReadOnly => true;

        public bool Remove(T item)
        => throw new NotSupportedException();

        public IEnumerator<T> GetEnumerator()
        => set.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
        => set.GetEnumerator();
    }
    #endregion
    #region SetProvider
    public sealed class SetProvider : Provider, ISetProvider, IObjectProvider
    {
        /// <summary>
        /// The HashSet uses the default comparer, so which values count as the same element depends
        /// on Provider's own Equals and GetHashCode.
        /// </summary>
        public readonly ReadOnlySet<Provider> Value;
        /// <summary>
        /// Per-instance property table, filled on demand by GetProperty.
        /// </summary>
        public readonly Dictionary<string, ReferenceValue> Property = new Dictionary<string, ReferenceValue>();

        public SetProvider()
        {
            Value = new ReadOnlySet<Provider>(new HashSet<Provider>());
        }

        internal SetProvider(IEnumerable<Provider> set)
        {
            // Copies the sequence and duplicates collapse, e.g. [a, a, b] gives a set of two.
            Value = new ReadOnlySet<Provider>(new HashSet<Provider>(set));
        }

        internal SetProvider(ISet<Provider> set)
        {
            // Wraps without copying; the operation methods pass in a HashSet they have just built
            // and hold no other reference to.
            Value = new ReadOnlySet<Provider>(set);
        }

        public IEnumerable<Result<bool>>
        Contains(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
        {
            // Membership is tested on the referenced provider, not on the ReferenceValue wrapper.
            yield return Value.Contains(rv.Provider);
        }

        public IEnumerable<Result<Provider>>
        SetDifference(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
        {
            var v = rv.Provider;
            IEnumerable<Provider> p;
            // Exact type comparison rather than an is-check; any operand other than SetProvider or
            // ArrayProvider throws InvalidOperationException when enumerated.
            var t = v.GetType();
            if (t == typeof(SetProvider))
            {
                p = ((SetProvider)v).Value;
            }
            else if (t == typeof(ArrayProvider))
            {
                var a = ((ArrayProvider)v).Value;
                // Array slots are unwrapped to their providers; the Select is lazy and runs when
                // the set operation enumerates it.
                p = a.Select(x => x.Value.Provider);
            }
            else
            {
                throw new InvalidOperationException();
            }
            // Copying keeps the receiver unchanged, e.g. {1,2,3} minus [2,4] yields {1,3} while
            // the original still holds {1,2,3}.
            var set = new HashSet<Provider>(Value);
            set.ExceptWith(p);
            yield return new Result<Provider>(new SetProvider(set));
        }

        public IEnumerable<Result<Provider>>
        Intersect(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
        {
            var v = rv.Provider;
            IEnumerable<Provider> p;
            var t = v.GetType();
            if (t == typeof(SetProvider))
            {
                p = ((SetProvider)v).Value;
            }
            else if (t == typeof(ArrayProvider))
            {
                var a = ((ArrayProvider)v).Value;
                p = a.Select(x => x.Value.Provider);
            }
            else
            {
                throw new InvalidOperationException();
            }
            var set = new HashSet<Provider>(Value);
            // For example {1,2,3} intersected with {2,4} yields {2}.
            set.IntersectWith(p);
            yield return new Result<Provider>(new SetProvider(set));
        }

        public IEnumerable<Result<Provider>>
        Union(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
        {
            var v = rv.Provider;
            IEnumerable<Provider> p;
            var t = v.GetType();
            if (t == typeof(SetProvider))
            {
                p = ((SetProvider)v).Value;
            }
            else if (t == typeof(ArrayProvider))
            {
                var a = ((ArrayProvider)v).Value;
                p = a.Select(x => x.Value.Provider);
            }
            else
            {
                throw new InvalidOperationException();
            }
            var set = new HashSet<Provider>(Value);
            // For example {1,2} united with [2,3,3] yields {1,2,3}, since duplicates collapse.
            set.UnionWith(p);
            yield return new Result<Provider>(new SetProvider(set));
        }

        public IEnumerable<Result<int>>
        SetCompare(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
        {
            var v = rv.Provider;
            IEnumerable<Provider> p;
            var t = v.GetType();
            if (t == typeof(SetProvider))
            {
                p = ((SetProvider)v).Value;
            }
            else if (t == typeof(ArrayProvider))
            {
                var a = ((ArrayProvider)v).Value;
                p = a.Select(x => x.Value.Provider);
            }
            else
            {
                throw new InvalidOperationException();
            }
            // Checks run in order: proper subset, proper superset, equal, else incomparable. {1}
            // against {1,2} gives SUBSET, {1,2} against {1} gives SUPERSET, {1,2} against [2,1,1]
            // gives EQUAL because duplicates are ignored, {1,2} against {2,3} gives INCOMPARABLE.
            // An array operand's lazy projection is re-enumerated by each check.
            if (Value.IsProperSubsetOf(p))
            {
                yield return SUBSET;
                yield break;
            }
            if (Value.IsProperSupersetOf(p))
            {
                yield return SUPERSET;
                yield break;
            }
            if (Value.SetEquals(p))
            {
                yield return EQUAL;
                yield break;
            }
            yield return INCOMPARABLE;
            yield break;
        }

        public IEnumerable<Result<IEnumerator<Provider>>> GetEnumerator(AstInterpreter ai, ReferenceValue thisReference)
        {
            // The enumerator walks the live wrapped set; HashSet gives no defined element order.
            yield return new Result<IEnumerator<Provider>>(Value.GetEnumerator());
        }

        public ReferenceValue GetProperty(ReferenceValue thisReference, string name)
        {
            // Reading an unknown name records it with Constants.Nil, so the dictionary grows on
            // reads as well as writes.
            if (!Property.ContainsKey(name))
            {
                Property[name] = Constants.Nil;
            }
            return Property[name];
        }

        public override bool IsTrue(ReferenceValue thisReference)
        {
            // An empty set is false and any element makes it true.
            return Value.Count > 0;
        }
        public override IEnumerable<Result<Provider>>
        Negate(AstInterpreter ai, ReferenceValue thisReference)
        {
            // The inverse of IsTrue as a number: One for an empty set, Zero otherwise.
            yield return Value.Count == 0 ? Constants.One : Constants.Zero;
        }
    }
    #endregion
}
