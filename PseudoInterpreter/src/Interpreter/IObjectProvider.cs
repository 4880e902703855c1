/*
 * Resolves a named member of a value directly to another ReferenceValue.
 */
using PseudoInterpreter.Recursive;
using System;

namespace PseudoInterpreter.Interpreter
{
    public interface IObjectProvider
    {
        ReferenceValue GetProperty(ReferenceValue thisReference, String name);
    }
}
