/*
 * Represents a 1-based sparse array value in the interpreter. Elements live in a SparseArray keyed
 * by integer index, and named properties live in a dictionary whose "length" entry is the same
 * reference object the array is built with. A change to that reference raises ValueChanged, and
 * the handler turns the new value back into Length. Indexed reads create missing slots on demand,
 * slicing renumbers from 1, and the set operations copy element providers into a SetProvider and
 * delegate to it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using PseudoInterpreter.Recursive;
using System;
namespace PseudoInterpreter.Interpreter
{
    public sealed class ArrayProvider : Provider, IArrayProvider, ISetProvider, IObjectProvider
    {
        /// <summary>
        /// Elements keyed by 1-based index; keys may be absent, so gaps are allowed below Length.
        /// </summary>
        public readonly SparseArray Value;
        /// <summary>
        /// Seeded with "length" in the constructor, so a script reading or assigning the length
        /// property reaches LengthReference.
        /// </summary>
        public readonly Dictionary<string, ReferenceValue> Property;

        public int Length { get { return Value.Length; } set { Value.Length = value; } }

        public ArrayProvider()
            : this(new Dictionary<int, ReferenceValue>(), 0)
        { }

        /// <summary>
        /// Shared by Property["length"] and the SparseArray, and watched by
        /// LengthReference_ValueChanged.
        /// </summary>
        private ReferenceValue LengthReference;
        private ArrayProvider(Dictionary<int, ReferenceValue> value, int length)
        {
            LengthReference = new IntegerConstantProvider(length);
            LengthReference.ValueChanged += LengthReference_ValueChanged;
            Value = new SparseArray(value, LengthReference, length);
            Property = new Dictionary<string, ReferenceValue>();
            Property.Add("length", LengthReference);
        }

        public override IEnumerable<Result<Provider>> Negate(AstInterpreter ai, ReferenceValue thisReference)
        {
            // Logical negation, consistent with IsTrue: an empty array yields One and a non-empty
            // one yields Zero.
            yield return (Length==0)?Constants.One:Constants.Zero;
        }

        public override bool IsTrue(ReferenceValue thisReference)
        {
            return Length > 0;
        }

        public ReferenceValue GetIndexedProperty(ReferenceValue thisReference, ReferenceValue rv)
        {
            var indexProvider = rv.Provider;
            var indexType = indexProvider.GetType();
            // Exact type comparison, so only IntegerConstantProvider indexes are accepted; a float
            // index such as 2.0 throws.
            if (indexType == typeof(IntegerConstantProvider))
            {
                var index = (int)((IntegerConstantProvider)indexProvider).Value;
                if (index <= 0)
                    throw new InvalidOperationException("Array indexes begins at 1");
                // Reading a missing index stores Nil there and grows Length if needed. For
                // example, reading index 7 on a length-3 array sets Length to 7 and creates slot
                // 7, while slots 4 to 6 stay absent. The stored reference is returned so that
                // assigning through it writes into the array.
                if (!Value.ContainsKey(index))
                {
                    if (index > Length)
                        Length = index;
                    Value[index] = Constants.Nil;
                }
                return Value[index];
            }
            else
                throw new InvalidOperationException("An array index must be an integer value");
        }

        public ReferenceValue GetProperty(ReferenceValue thisReference, string name)
        {
            // Unknown property names are created as Nil on first access, following the same
            // pattern as indexed reads.
            if (!Property.ContainsKey(name))
                Property[name] = Constants.Nil;
            return Property[name];
        }

        public IEnumerable<Result<Provider>> Slice(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue start, ReferenceValue end)
        {
            var startProvider = start.Provider;
            var endProvider = end.Provider;
            var startType = startProvider.GetType();
            var endType = endProvider.GetType();
            int startIndex;
            int endIndex;
            if (startType == typeof(IntegerConstantProvider))
                startIndex = (int)((IntegerConstantProvider)startProvider).Value;
            else throw new InvalidOperationException("Cannot determine start index of slice");
            // The end may be an integer, or PositiveInfinity meaning "up to Length".
            if (endType == typeof(IntegerConstantProvider))
                endIndex = (int)((IntegerConstantProvider)endProvider).Value;
            else if (endProvider == Constants.PositiveInfinity)
                endIndex = Length;
            else throw new InvalidOperationException("Cannot determine end index of slice");
            if (startIndex <= 0)
                throw new InvalidOperationException("Array indexes begins at 1");
            // This check runs before end is clamped. For example, with Length 3, slicing 5..6
            // passes, end becomes 3, the loop never runs, and an empty array of length 0 is
            // returned.
            if (endIndex < startIndex)
                throw new InvalidOperationException("Array end index is less than start");
            if (endIndex > Length)
                endIndex = Length;

            // The result is renumbered from 1. Nil or absent elements are skipped but still
            // counted in i, so they become gaps. For example, with Length 5, slicing 2..9 clamps
            // end to 5 and maps positions 2..5 to 1..4 with length 4.
            var sliceValues = new Dictionary<int, ReferenceValue>();
            var i = 0;
            while (startIndex <= endIndex)
            {
                if (Value.ContainsKey(startIndex))
                {
                    var element = Value[startIndex];
                    if (element.Provider != Constants.Nil)
                        sliceValues.Add(i + 1, element.Provider);
                }
                startIndex++;
                i++;
            }
            yield return new ArrayProvider(sliceValues, i);

            yield break;
        }

        /// <summary>
        /// Numbers elements from 1 in enumeration order and sets the length to the element count;
        /// the array conversion below does the same.
        /// </summary>
        public static implicit operator ArrayProvider(List<ReferenceValue> data)
        {
            var result = new ArrayProvider();
            var count = 0;
            foreach (var v in data)
            {
                count++;
                result.Value.Add(count, v);
            }
            result.LengthReference.SetValue((IntegerConstantProvider)count, false);
            return result;
        }

        public static implicit operator ArrayProvider(ReferenceValue[] data)
        {
            var result = new ArrayProvider();
            var count = 0;
            foreach (var v in data)
            {
                count++;
                result.Value.Add(count, v);
            }
            result.LengthReference.SetValue((IntegerConstantProvider)count, false);
            return result;
        }

        /// <summary>
        /// Keeps the given keys, and the length becomes the largest key. It is 0 when the input is
        /// empty or no key is positive. The array overload below behaves identically.
        /// </summary>
        public static implicit operator ArrayProvider(List<KeyValuePair<int, ReferenceValue>> data)
        {
            var result = new ArrayProvider();
            var max = 0;
            foreach (var v in data)
            {
                if (v.Key > max)
                    max = v.Key;
                result.Value.Add(v.Key, v.Value);
            }
            result.LengthReference.SetValue((IntegerConstantProvider)max, false);
            return result;
        }

        public static implicit operator ArrayProvider(KeyValuePair<int, ReferenceValue>[] data)
        {
            var result = new ArrayProvider();
            var max = 0;
            foreach (var v in data)
            {
                if (v.Key > max)
                    max = v.Key;
                result.Value.Add(v.Key, v.Value);
            }
            result.LengthReference.SetValue((IntegerConstantProvider)max, false);
            return result;
        }

        /// <summary>
        /// Only stored entries are compared, so absent slots are never tested, but Nil slots
        /// created by earlier reads are. The loop stops with true at the first element that IsEqual
        /// reports equal, and yields false otherwise.
        /// </summary>
        public IEnumerable<Result<bool>> Contains(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
        {
            var isEqual = new Result<bool>();
            foreach (var v in Value)
            {
                // Runs the element's IsEqual through the interpreter, which writes the outcome
                // into isEqual before it is tested.
                yield return ai.Call<bool, bool>(v.Value.IsEqual(ai, rv), isEqual);
                if (isEqual)
                {
                    yield return true;
                }
            }
            yield return false;
        }

        /// <summary>
        /// Builds a SetProvider from every stored element provider, including Nil slots, and
        /// returns its result. Intersect, Union and SetCompare below follow the same pattern.
        /// </summary>
        public IEnumerable<Result<Provider>> SetDifference(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
        {
            yield return ai.Return(
                    new SetProvider(Value.Select(x=>x.Value.Provider))
                        .SetDifference(ai, thisReference, rv)
                    );
        }

        public IEnumerable<Result<Provider>> Intersect(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
        {
            yield return ai.Return(
                    new SetProvider(Value.Select(x=>x.Value.Provider))
                        .Intersect(ai, thisReference, rv)
                    );
        }

        public IEnumerable<Result<Provider>> Union(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
        {
            yield return ai.Return(
                    new SetProvider(Value.Select(x=>x.Value.Provider))
                        .Union(ai, thisReference, rv)
                    );
        }

        public IEnumerable<Result<int>> SetCompare(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue rv)
        {
            yield return ai.Return(
                    new SetProvider(Value.Select(x=>x.Value.Provider))
                        .SetCompare(ai, thisReference, rv)
                    );
        }

        public IEnumerable<Result<IEnumerator<Provider>>> GetEnumerator(AstInterpreter ai, ReferenceValue thisReference)
        {
            // Enumerates the stored element providers with duplicates removed, so a value stored
            // at several indexes is visited once.
            yield return new Result<IEnumerator<Provider>>(Value.Select(x => x.Value.Provider).Distinct().GetEnumerator());
        }

        /// <summary>
        /// Accepts an integer, or a float with no fractional part: 4.0 sets Length to 4, while 4.5
        /// or a non-numeric value throws.
        /// </summary>
        void LengthReference_ValueChanged(object sender, ValueChangedArgs e)
        {
            var p = e.After;
            var ptype = p.GetType();
            if (ptype == typeof(IntegerConstantProvider))
                Length = (int)((IntegerConstantProvider)p).Value;
            else if (ptype == typeof(FloatConstantProvider))
            {
                var fValue = ((FloatConstantProvider)p).Value;
                if (Math.Truncate(fValue) == fValue)
                    Length = (int)fValue;
                else throw new InvalidOperationException("length must be an integer number");
            }
            else throw new InvalidOperationException("length must be an integer number");
        }
    }
}
