/*
 * Event data that pairs the Provider held before a change with the one held after it; both are
 * fixed at construction.
 */
using System;
using System.ComponentModel;

namespace PseudoInterpreter.Interpreter
{
    [ImmutableObject(true)]
    internal sealed class ValueChangedArgs : EventArgs
    {
        public readonly Provider Before;
        public readonly Provider After;

        public ValueChangedArgs(Provider before, Provider after)
        {
            Before = before;
            After = after;
        }
    }
}
