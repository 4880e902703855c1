/*
 * Builds the variable table for one function call from a MethodInfo. It throws
 * InvalidOperationException when the argument count differs from the parameter count, binds each
 * parameter name to its argument, and then sets every local to Constants.Nil, while Result starts
 * as null. Example: Parameters [n], Locals [i] and arguments [v] give {n: v, i: Nil}.
 */
using System;
using System.Collections.Generic;
using PseudoInterpreter.Ast;

namespace PseudoInterpreter.Interpreter
{
    internal sealed class RuntimeMethodInfo
    {
        public ReferenceValue Result;
        public Dictionary<string, ReferenceValue> Locals;

        public RuntimeMethodInfo(MethodInfo minfo, ReferenceValue[] Arguments)
        {
            Result = null;
            if (Arguments.Length != minfo.Parameters.Count)
            {
                throw new InvalidOperationException("Argument length mismatch");
            }

            Locals = new Dictionary<string, ReferenceValue>();
            for (int i = 0; i < Arguments.Length; i++)
            {
                Locals.Add(minfo.Parameters[i], Arguments[i]);
            }
            for (int i = 0; i < minfo.Locals.Count; i++)
            {
                Locals.Add(minfo.Locals[i], Constants.Nil);
            }
        }
    }
}
