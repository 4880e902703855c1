/*
 * Defines three interpreter values: native methods backed by C# delegates, the nil constant, and
 * objects whose properties are keyed by string. Native methods are always truthy. Implicit
 * conversions adapt several delegate shapes to a single stored signature. Nil is falsy, and
 * reading a property or index through a reference that holds nil first replaces that reference's
 * value with a new object or array. Objects keep their properties in a dictionary and are truthy
 * only while it is non-empty.
 */
namespace PseudoInterpreter.Interpreter {
	using Recursive;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Numerics;

	
	[ImmutableObject(true)]
	public sealed class NativeMethodProvider : Provider, ICallProvider {
		/// <summary>
		/// Gets the interpreter and the argument references. Call never passes the receiver
		/// reference on.
		/// </summary>
		internal readonly Func<AstInterpreter, ReferenceValue[], IEnumerable<Result<Provider>>> Method;
		public NativeMethodProvider(Func<AstInterpreter, ReferenceValue[], IEnumerable<Result<Provider>>> method) { Method = method; }
		/// <summary>
		/// A native method is always truthy, so its negation yields Zero.
		/// </summary>
		public override IEnumerable<Result<Provider>> Negate(AstInterpreter ai, ReferenceValue thisReference) { yield return   Constants.Zero; }
		public override Boolean IsTrue(ReferenceValue thisReference) { return true; }
		public IEnumerable<Result<Provider>> Call(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue[] arguments) { yield return   ai.Return<Provider>(Method(ai, arguments)); }
		public static implicit operator NativeMethodProvider(Func<AstInterpreter, ReferenceValue[], IEnumerable<Result<Provider>>> method) { return new NativeMethodProvider(method); }
		/// <summary>
		/// This form ignores the interpreter and receives the full argument array.
		/// </summary>
		public static implicit operator NativeMethodProvider(Func<ReferenceValue[],    Provider               > method) { return new NativeMethodProvider((x,y) => new List<Result<Provider>> { method(y) }); }
		/// <summary>
		/// If any argument is supplied, this form yields Nil and never invokes the delegate. The
		/// same holds for the two forms that follow.
		/// </summary>
		public static implicit operator NativeMethodProvider(Func<AstInterpreter,      Provider               > method) { return new NativeMethodProvider((x,y) => y.Length != 0 ? new List<Result<Provider>> { Constants.Nil } : new List<Result<Provider>> { method(x) }); }
		public static implicit operator NativeMethodProvider(Func<AstInterpreter,      IEnumerable<Result<Provider>>> method) { return new NativeMethodProvider((x,y) => y.Length != 0 ? new List<Result<Provider>> { Constants.Nil } : method(x)); }
		public static implicit operator NativeMethodProvider(Func<                     Provider               > method) { return new NativeMethodProvider((x,y) => y.Length != 0 ? new List<Result<Provider>> { Constants.Nil } : new List<Result<Provider>> { method() }); }
	}

	
	[ImmutableObject(true)]
	internal sealed class NilConstantProvider : Provider, IArrayProvider, IObjectProvider {
		public NilConstantProvider() { }
		public override Boolean IsTrue(ReferenceValue thisReference) { return false; }
		/// <summary>
		/// Nil is falsy, so its negation yields One.
		/// </summary>
		public override IEnumerable<Result<Provider>> Negate(AstInterpreter ai, ReferenceValue thisReference) { yield return   Constants.One; }
		/// <summary>
		/// Stores a new array in the reference before indexing, so the indexed slot belongs to that
		/// array rather than to nil.
		/// </summary>
		public ReferenceValue GetIndexedProperty(ReferenceValue thisReference, ReferenceValue rv) { var tmp               = new ArrayProvider(); thisReference.SetValue(tmp); return tmp.GetIndexedProperty(thisReference, rv); }
		/// <summary>
		/// Stores a new object in the reference in the same way, so the property lookup then
		/// creates the entry on that object.
		/// </summary>
		public ReferenceValue GetProperty(ReferenceValue thisReference, String name)              { var tmp               = new ObjectProvider(); thisReference.SetValue(tmp); return tmp.GetProperty(thisReference, name); }
		public IEnumerable<Result<Provider>> Slice(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue start, ReferenceValue end) { throw new InvalidOperationException(); }
	}

	
	public sealed class ObjectProvider : Provider, IObjectProvider {
		public readonly Dictionary<String, ReferenceValue> Value;
		public ObjectProvider() { Value = new Dictionary<String, ReferenceValue>(); }
		/// <summary>
		/// An empty object is falsy and negates to One. An object with one or more properties
		/// negates to Zero.
		/// </summary>
		public override IEnumerable<Result<Provider>> Negate(AstInterpreter ai, ReferenceValue thisReference) { yield return   Value.Count == 0 ? Constants.One : Constants.Zero; }
		public override Boolean IsTrue(ReferenceValue thisReference) { return Value.Count > 0; }
		/// <summary>
		/// Reading a missing name inserts a Nil entry. So merely reading obj.x on an empty object
		/// makes Count 1, and the object becomes truthy.
		/// </summary>
		public ReferenceValue GetProperty(ReferenceValue thisReference, String name) { if (!Value.ContainsKey(name)) Value[name] = Constants.Nil; return Value[name]; }
		/// <summary>
		/// Dictionary.Add throws if a key appears twice. That can only happen with the list and
		/// array sources below.
		/// </summary>
		public static implicit operator ObjectProvider(Dictionary<String, ReferenceValue>          data) { var result = new ObjectProvider(); foreach (var kvp in data) result.Value.Add(kvp.Key, kvp.Value); return result; }
		public static implicit operator ObjectProvider(List<KeyValuePair<String, ReferenceValue>>  data) { var result = new ObjectProvider(); foreach (var kvp in data) result.Value.Add(kvp.Key, kvp.Value); return result; }
		public static implicit operator ObjectProvider(KeyValuePair<String, ReferenceValue>[]      data) { var result = new ObjectProvider(); foreach (var kvp in data) result.Value.Add(kvp.Key, kvp.Value); return result; }
	}
}
