/*
 * Wraps a reflected method as a callable interpreter value; calling it hands the method and
 * arguments to the interpreter and yields the returned reference's provider.
 */
namespace PseudoInterpreter.Interpreter
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Reflection;
	using PseudoInterpreter.Recursive;

	[ImmutableObject(true)]
	public sealed class FunctionProvider : Provider
		, ICallProvider
	{
		#region variables
		public readonly MethodInfo MethodInfo;
		#endregion

		#region constructors
		public FunctionProvider(MethodInfo minfo)
		{
			this.MethodInfo = minfo;
		}
		#endregion

		public override IEnumerable<Result<Provider>> Negate(AstInterpreter ai, ReferenceValue thisReference)
		{
			yield return Constants.Zero;
		}

		public override bool IsTrue(ReferenceValue thisReference)
		{
			// A function value always counts as true in a condition.
			return true;
		}

		public IEnumerable<Result<Provider>> Call(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue[] arguments)
		{
			var result = new Result<ReferenceValue>();
			// This step yields the nested call so the interpreter runs it and fills result before
			// the next line reads it.
			yield return ai.Call<Provider, ReferenceValue>(ai.CallFunction(MethodInfo, arguments), result);
			yield return ((ReferenceValue)result).Provider;
		}
	}
}
