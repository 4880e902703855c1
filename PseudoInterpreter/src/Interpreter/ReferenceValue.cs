/*
 * Wraps a Provider in a mutable slot so interpreted values can be reassigned in place, and turns
 * each language operation into a call on that provider. Almost every operation is an
 * iterator-based coroutine that passes the provider's own enumerable to the AstInterpreter and
 * reads the outcome from a Result holder once the loop resumes. Operations that produce a value
 * build a fresh ReferenceValue around the provider that comes back, so the operands keep their
 * providers. Reassignment goes through SetValue, which can raise ValueChanged to subscribers.
 */
using PseudoInterpreter.Recursive;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PseudoInterpreter.Interpreter
{
  /// <summary>
  /// A slot holding one Provider. The Provider setter is internal, so outside code reassigns
  /// through SetValue, which decides whether to notify.
  /// </summary>
  public sealed class ReferenceValue
  {
    public Provider Provider { get; internal set; }

    /// <summary>
    /// Raised by SetValue with the old and new providers. The constructor also runs SetValue, but a
    /// new instance has no subscribers yet, so it raises nothing.
    /// </summary>
    internal event EventHandler<ValueChangedArgs> ValueChanged;

    /// <summary>
    /// Copies the other slot's current provider, not the slot itself, so later reassignments of
    /// value do not reach this one.
    /// </summary>
    public void SetValue(ReferenceValue value)
    {
      SetValue(value.Provider);
    }

    public void SetValue(Provider value)
    {
      SetValue(value, true);
    }

    /// <summary>
    /// The provider is stored even when it is null or Constants.Nil; only the notification is
    /// skipped in those cases, as it is when notifyChange is false.
    /// </summary>
    public void SetValue(Provider value, bool notifyChange)
    {
      // The previous provider is captured before overwriting so handlers receive both the before
      // and after values.
      var before = Provider;
      Provider = value;

      if ((Provider != null) && (Provider != Constants.Nil))
      {
        if (notifyChange)
        {
          if (ValueChanged != null)
          {
            ValueChanged(this, new ValueChangedArgs(before, value));
          }
        }
      }
    }

    /// <summary>
    /// Returns the set provider's enumerator directly through ai.Return, with no holder. As with
    /// the other interface-specific members, the as cast yields null when the provider lacks the
    /// interface, so the call then throws NullReferenceException.
    /// </summary>
    public IEnumerable<Result<IEnumerator<Provider>>> GetEnumerator(AstInterpreter ai)
    {
      yield return ai.Return((Provider as ISetProvider).GetEnumerator(ai, this));
    }

    /// <summary>
    /// Passes this rather than the bare provider so the provider can tie the returned property
    /// reference to this slot.
    /// </summary>
    public ReferenceValue GetProperty(string name)
    {
      return (Provider as IObjectProvider).GetProperty(this, name);
    }

    public ReferenceValue GetIndexedProperty(ReferenceValue index)
    {
      return (Provider as IArrayProvider).GetIndexedProperty(this, index);
    }

    /// <summary>
    /// The comparison runs as a nested coroutine. cmp is only read after the yield resumes, when
    /// ai.Call has filled it.
    /// </summary>
    public IEnumerable<Result<bool>> IsEqual(AstInterpreter ai, ReferenceValue rv)
    {
      Result<int> cmp = new Result<int>();
      yield return ai.Call<bool, int>(Provider.Compare(ai, this, rv), cmp);
      yield return cmp == 0;
    }

    public IEnumerable<Result<bool>> IsDifferent(AstInterpreter ai, ReferenceValue rv)
    {
      Result<int> cmp = new Result<int>();
      yield return ai.Call<bool, int>(Provider.Compare(ai, this, rv), cmp);
      yield return cmp != 0;
    }

    public IEnumerable<Result<bool>> IsGreater(AstInterpreter ai, ReferenceValue rv)
    {
      Result<int> cmp = new Result<int>();
      yield return ai.Call<bool, int>(Provider.Compare(ai, this, rv), cmp);
      // Only an exact 1 counts as greater. A Compare result of 2 would make IsGreater and IsLess
      // false but IsDifferent true, so these checks rely on Compare returning exactly -1, 0 or 1.
      yield return cmp == 1;
    }

    public IEnumerable<Result<bool>> IsGreaterEqual(AstInterpreter ai, ReferenceValue rv)
    {
      Result<int> cmp = new Result<int>();
      yield return ai.Call<bool, int>(Provider.Compare(ai, this, rv), cmp);
      // The holder is converted to int once so it can be tested twice.
      int val = cmp;
      yield return val == 0 || val == 1;
    }

    public IEnumerable<Result<bool>> IsLess(AstInterpreter ai, ReferenceValue rv)
    {
      Result<int> cmp = new Result<int>();
      yield return ai.Call<bool, int>(Provider.Compare(ai, this, rv), cmp);
      yield return cmp == -1;
    }

    public IEnumerable<Result<bool>> IsLessEqual(AstInterpreter ai, ReferenceValue rv)
    {
      Result<int> cmp = new Result<int>();
      yield return ai.Call<bool,int>(Provider.Compare(ai, this, rv), cmp);
      int val = cmp;
      yield return val == 0 || val == -1;
    }

    public IEnumerable<Result<ReferenceValue>> Multiply(AstInterpreter ai, ReferenceValue rv)
    {
      Result<Provider> value = new Result<Provider>();
      yield return ai.Call<ReferenceValue, Provider>((Provider as IMathProvider).Multiply(ai, this, rv), value);
      // The holder converts to the resulting Provider, and the result is wrapped in a new slot, so
      // both operands keep their providers.
      yield return new ReferenceValue(value);
    }

    public IEnumerable<Result<ReferenceValue>> Add(AstInterpreter ai, ReferenceValue rv)
    {
      Result<Provider> value = new Result<Provider>();
      yield return ai.Call<ReferenceValue, Provider>((Provider as IMathProvider).Add(ai, this, rv), value);
      yield return new ReferenceValue(value);
    }

    public IEnumerable<Result<ReferenceValue>> Subtract(AstInterpreter ai, ReferenceValue rv)
    {
      Result<Provider> value = new Result<Provider>();
      yield return ai.Call<ReferenceValue, Provider>((Provider as IMathProvider).Subtract(ai, this, rv), value);
      yield return new ReferenceValue(value);
    }

    public IEnumerable<Result<ReferenceValue>> Divide(AstInterpreter ai, ReferenceValue rv)
    {
      Result<Provider> value = new Result<Provider>();
      yield return ai.Call<ReferenceValue, Provider>((Provider as IMathProvider).Divide(ai, this, rv), value);
      yield return new ReferenceValue(value);
    }

    public IEnumerable<Result<ReferenceValue>> Remainder(AstInterpreter ai, ReferenceValue rv)
    {
      Result<Provider> value = new Result<Provider>();
      yield return ai.Call<ReferenceValue, Provider>((Provider as IMathProvider).Remainder(ai, this, rv), value);
      yield return new ReferenceValue(value);
    }

    /// <summary>
    /// Arguments are handed over as slots, so the called provider can reassign them through
    /// SetValue.
    /// </summary>
    public IEnumerable<Result<ReferenceValue>> Call(AstInterpreter interpreter, ReferenceValue[] arguments)
    {
      Result<Provider> value = new Result<Provider>();
      yield return interpreter.Call<ReferenceValue, Provider>((Provider as ICallProvider).Call(interpreter, this, arguments), value);
      yield return new ReferenceValue(value);
    }

    public IEnumerable<Result<ReferenceValue>> SetDifference(AstInterpreter ai, ReferenceValue rv)
    {
      Result<Provider> value = new Result<Provider>();
      yield return ai.Call<ReferenceValue, Provider>((Provider as ISetProvider).SetDifference(ai, this, rv), value);
      yield return new ReferenceValue(value);
    }

    public IEnumerable<Result<ReferenceValue>> Union(AstInterpreter ai, ReferenceValue rv)
    {
      Result<Provider> value = new Result<Provider>();
      yield return ai.Call<ReferenceValue, Provider>((Provider as ISetProvider).Union(ai, this, rv), value);
      yield return new ReferenceValue(value);
    }

    public IEnumerable<Result<ReferenceValue>> Intersect(AstInterpreter ai, ReferenceValue rv)
    {
      Result<Provider> value = new Result<Provider>();
      yield return ai.Call<ReferenceValue, Provider>((Provider as ISetProvider).Intersect(ai, this, rv), value);
      yield return new ReferenceValue(value);
    }

    /// <summary>
    /// The roles are reversed here: rv is the set and its provider does the lookup, while this is
    /// the element. Only rv needs a set provider.
    /// </summary>
    public IEnumerable<Result<bool>> BelongsTo(AstInterpreter ai, ReferenceValue rv)
    {
      yield return ai.Return((rv.Provider as ISetProvider).Contains(ai, rv, this));
    }

    public IEnumerable<Result<bool>> NotBelongsTo(AstInterpreter ai, ReferenceValue rv)
    {
      Result<bool> value = new Result<bool>();
      // Unlike BelongsTo, the result has to be inverted, so the check runs through ai.Call and its
      // holder instead of being passed straight back.
      yield return ai.Call<bool, bool>((rv.Provider as ISetProvider).Contains(ai, rv, this), value);
      yield return !value;
    }

    /// <summary>
    /// SetCompare is read as -1 for a strict subset, 0 for equal sets and 1 for a strict superset.
    /// Any other value makes all four subset and superset checks false.
    /// </summary>
    public IEnumerable<Result<bool>> IsStrictSubsetOf(AstInterpreter ai, ReferenceValue rv)
    {
      Result<int> compare = new Result<int>();
      yield return ai.Call<bool, int>((Provider as ISetProvider).SetCompare(ai, this, rv), compare);
      yield return compare == -1;
    }

    public IEnumerable<Result<bool>> IsStrictSupersetOf(AstInterpreter ai, ReferenceValue rv)
    {
      Result<int> compare = new Result<int>();
      yield return ai.Call<bool, int>((Provider as ISetProvider).SetCompare(ai, this, rv), compare);
      yield return compare == 1;
    }

    public IEnumerable<Result<bool>> IsSubsetOf(AstInterpreter ai, ReferenceValue rv)
    {
      Result<int> compare = new Result<int>();
      yield return ai.Call<bool, int>((Provider as ISetProvider).SetCompare(ai, this, rv), compare);
      int cmp = compare;
      // For example, two equal sets give 0, which counts as a subset but not as a strict subset.
      yield return cmp == -1 || cmp == 0;
    }

    public IEnumerable<Result<bool>> IsSupersetOf(AstInterpreter ai, ReferenceValue rv)
    {
      Result<int> compare = new Result<int>();
      yield return ai.Call<bool, int>((Provider as ISetProvider).SetCompare(ai, this, rv), compare);
      int cmp = compare;
      yield return cmp == 1 || cmp == 0;
    }

    /// <summary>
    /// Negate is called on the base Provider, not on IMathProvider, so every provider type reaches
    /// it without a cast.
    /// </summary>
    public IEnumerable<Result<ReferenceValue>> Negate(AstInterpreter ai)
    {
      Result<Provider> value = new Result<Provider>();
      yield return ai.Call<ReferenceValue, Provider>(Provider.Negate(ai, this), value);
      yield return new ReferenceValue(value);
    }

    /// <summary>
    /// Opposite, Increment, Decrement, Ceiling and Floor all return a new slot and leave this one
    /// unchanged, so an in-place increment needs a separate SetValue.
    /// </summary>
    public IEnumerable<Result<ReferenceValue>> Opposite(AstInterpreter ai)
    {
      Result<Provider> value = new Result<Provider>();
      yield return ai.Call<ReferenceValue, Provider>((Provider as IMathProvider).Opposite(ai, this), value);
      yield return new ReferenceValue(value);
    }

    public IEnumerable<Result<ReferenceValue>> Increment(AstInterpreter ai)
    {
      Result<Provider> value = new Result<Provider>();
      yield return ai.Call<ReferenceValue, Provider>((Provider as IMathProvider).Increment(ai, this), value);
      yield return new ReferenceValue(value);
    }

    public IEnumerable<Result<ReferenceValue>> Decrement(AstInterpreter ai)
    {
      Result<Provider> value = new Result<Provider>();
      yield return ai.Call<ReferenceValue, Provider>((Provider as IMathProvider).Decrement(ai, this), value);
      yield return new ReferenceValue(value);
    }

    public IEnumerable<Result<ReferenceValue>> Ceiling(AstInterpreter ai)
    {
      Result<Provider> value = new Result<Provider>();
      yield return ai.Call<ReferenceValue, Provider>((Provider as IMathProvider).Ceiling(ai, this), value);
      yield return new ReferenceValue(value);
    }

    public IEnumerable<Result<ReferenceValue>> Floor(AstInterpreter ai)
    {
      Result<Provider> value = new Result<Provider>();
      yield return ai.Call<ReferenceValue, Provider>((Provider as IMathProvider).Floor(ai, this), value);
      yield return new ReferenceValue(value);
    }

    public IEnumerable<Result<ReferenceValue>> Slice(AstInterpreter ai, ReferenceValue start, ReferenceValue end)
    {
      Result<Provider> value = new Result<Provider>();
      // Both bounds are passed as slots, and the array provider decides how to interpret them.
      yield return ai.Call<ReferenceValue, Provider>((Provider as IArrayProvider).Slice(ai, this, start, end), value);
      yield return new ReferenceValue(value);
    }

    /// <summary>
    /// Truthiness is decided by the provider itself rather than by a fixed rule here.
    /// </summary>
    public bool IsTrue()
    {
      return Provider.IsTrue(this);
    }

    public ReferenceValue(Provider provider)
    {
      SetValue(provider);
    }

    /// <summary>
    /// The clone shares the same Provider object but gets its own slot with no subscribers, so
    /// reassigning one slot does not affect the other.
    /// </summary>
    public ReferenceValue Clone()
    {
      return new ReferenceValue(Provider);
    }

    /// <summary>
    /// This conversion lets a Provider be used wherever a ReferenceValue is expected, and each
    /// conversion builds a separate slot.
    /// </summary>
    public static implicit operator ReferenceValue(Provider provider)
    {
      return new ReferenceValue(provider);
    }
  }
}
