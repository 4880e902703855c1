/*
 * Contracts for values that can be indexed or sliced like arrays, and for values that can be
 * called; slicing and calling take the interpreter and yield a sequence of Result<Provider> items.
 */
using System.Collections.Generic;
using PseudoInterpreter.Ast;
using PseudoInterpreter.Recursive;

namespace PseudoInterpreter.Interpreter
{
	public interface IArrayProvider : IObjectProvider
	{
		IEnumerable<Result<Provider>> Slice(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue start, ReferenceValue end);
		ReferenceValue GetIndexedProperty(ReferenceValue thisReference, ReferenceValue rv);
	}

	public interface ICallProvider
	{
		IEnumerable<Result<Provider>> Call(AstInterpreter ai, ReferenceValue thisReference, ReferenceValue[] arguments);
	}
}
