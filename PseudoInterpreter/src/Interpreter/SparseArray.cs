/*
 * Holds interpreter array elements in a dictionary keyed by integer index, with a separate length
 * that is copied into a shared ReferenceValue whenever it changes. Writing an index above the
 * length grows it through the Length setter, and shrinking the length removes keys from the top
 * down.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using PseudoInterpreter.Interpreter;
using System.Numerics;
using PseudoInterpreter.Recursive;

namespace PseudoInterpreter.Interpreter
{
	public sealed class SparseArray : IEnumerable<KeyValuePair<int, ReferenceValue>>
	{
		private Dictionary<int, ReferenceValue> values;
		private int length;
		private ReferenceValue lengthReference;

		public int Length
		{
			get
			{
				return length;
			}
			set
			{
				if (value < 0)
				{
					throw new InvalidOperationException("length cannot be negative");
				}

				if (value == length)
				{
					return;
				}

				// Shrinking from 5 to 2 removes keys 5, 4 and 3.
				for (; length > value; length--)
				{
					values.Remove(length);
				}

				length = value;
				lengthReference.SetValue(new IntegerConstantProvider(length), false);
			}
		}

		public IEnumerator<KeyValuePair<int, ReferenceValue>> GetEnumerator()
		{
			return values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public ReferenceValue this[int index]
		{
			get
			{
				return values[index];
			}
			set
			{
				// Writing index 7 when the length is 3 sets Length to 7 without filling indices 4
				// to 6.
				if (index > length)
					Length = index;
				values[index] = value;
			}
		}

		internal SparseArray(Dictionary<int, ReferenceValue> values, ReferenceValue lengthReference,int length)
		{
			this.lengthReference = lengthReference;
			// Starting at -1 stops the setter's early return, so lengthReference always gets the
			// initial length.
			this.length = -1;
			this.values = values;
			this.Length = length;
		}

		public void Add(int key, ReferenceValue value)
		{
			values.Add(key, value);
		}

		public bool ContainsKey(int key)
		{
			return values.ContainsKey(key);
		}
	}
}
