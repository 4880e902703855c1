/*
 * Supplies the host-side built-ins for the interpreter. It installs a print binding and four
 * native functions (time, min, max, dump) on an AstInterpreter, and sends the resulting text to a
 * writer delegate given at construction. Min, Max, Dump and Print are iterator methods. Whenever
 * they need the interpreter to run something, such as a comparison or a nested formatting step,
 * they yield ai.Call with a Result holder and read that holder once control returns. PrintToString
 * and DumpToString turn a Provider into text recursively, sharing one dictionary per top-level
 * call so that cyclic structures end in a reference marker instead of recursing without end.
 */
namespace PseudoInterpreter.UI {
    using System;
    using System.Collections.Generic;
    using System.Numerics;
    using Interpreter;
    using Recursive;

    internal sealed class InterpreterEnvironment {
        /// <summary>
        /// Sink for all output. Print and Dump hand it one complete line per call, including the
        /// trailing "\n".
        /// </summary>
        private Action<string> Write;

        public InterpreterEnvironment(Action<string> write) {
            this.Write = write;
        }

        /// <summary>
        /// Binds print and exposes time, min, max and dump on the interpreter.
        /// </summary>
        public void Join(AstInterpreter interpreter) {
            // Print replaces the interpreter's print binding, while the other four are registered
            // by name through Expone.
            interpreter.SetPrintBinding(this.Print);
            // Time takes neither the interpreter nor arguments, so it is wrapped by converting a
            // Func<Provider> instead of using the constructor that min, max and dump go through.
            interpreter.Expone("time", (NativeMethodProvider)(Func<Provider>)this.Time);
            interpreter.Expone("min", new NativeMethodProvider(this.Min));
            interpreter.Expone("max", new NativeMethodProvider(this.Max));
            interpreter.Expone("dump", new NativeMethodProvider(this.Dump));
        }

        public Provider Time() {
            // Milliseconds since the Unix epoch in UTC. The BigInteger cast truncates the
            // fractional double toward zero, so 1.9 ms becomes 1.
            return new IntegerConstantProvider((BigInteger)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds);
        }

        /// <summary>
        /// Keeps a running candidate that starts at the first argument and is replaced whenever it
        /// compares greater than the next one. For 5, 2, 7 it switches to 2 at i=1 and keeps it at
        /// i=2, yielding 2's provider.
        /// </summary>
        public IEnumerable<Result<Provider>> Min(AstInterpreter ai, ReferenceValue[] arguments) {
            if (arguments.Length == 0) {
                yield return Constants.Nil;
            }

            ReferenceValue reference = arguments[0];
            Result<bool> is_less = new Result<bool>();

            for (int i = 1; i < arguments.Length; i++) {
                // The comparison is run by the interpreter and may involve script code, so it is
                // yielded, and is_less is read only after control comes back here.
                yield return ai.Call<Provider, bool>(reference.IsGreater(ai, arguments[i]), is_less);

                if (is_less) {
                    reference = arguments[i];
                }
            }

            // Yields the provider held by the chosen argument, not the ReferenceValue wrapper.
            yield return reference.Provider;
        }

        /// <summary>
        /// Mirrors Min but uses IsLess, so the candidate moves to any later argument it is less
        /// than. For 5, 2, 7 it keeps 5 at i=1 and switches to 7 at i=2.
        /// </summary>
        public IEnumerable<Result<Provider>> Max(AstInterpreter ai, ReferenceValue[] arguments) {
            if (arguments.Length == 0) {
                yield return Constants.Nil;
            }

            ReferenceValue reference = arguments[0];
            Result<bool> is_greater = new Result<bool>();

            for (int i = 1; i < arguments.Length; i++) {
                // Same yield-then-read pattern as Min. is_greater holds the outcome of IsLess on
                // the current candidate.
                yield return ai.Call<Provider, bool>(reference.IsLess(ai, arguments[i]), is_greater);

                if (is_greater) {
                    reference = arguments[i];
                }
            }

            yield return reference.Provider;
        }

        /// <summary>
        /// Only the first argument is formatted, and any further arguments are ignored. After the
        /// line is written, Nil is yielded, so dump itself produces Nil.
        /// </summary>
        public IEnumerable<Result<Provider>> Dump(AstInterpreter ai, ReferenceValue[] arguments) {
            if (arguments.Length == 0) {
                yield return Constants.Nil;
            }

            Result<string> result = new Result<string>();
            // A fresh dictionary and level 1 mean reference markers count levels from this dumped
            // value.
            yield return ai.Call<Provider, string>(this.DumpToString(ai, arguments[0].Provider, new Dictionary<Provider, int>(), 1), result);
            this.Write(result + "\n");
            yield return Constants.Nil;
        }

        /// <summary>
        /// Print yields nothing after writing. It only drives the formatting step and then emits
        /// the line.
        /// </summary>
        public IEnumerable<Result> Print(AstInterpreter ai, ReferenceValue value) {
            Result<string> result = new Result<string>();
            // Each print starts with an empty path dictionary at level 1, so nothing is carried
            // over between calls.
            yield return ai.Call(this.PrintToString(ai, value.Provider, new Dictionary<Provider, int>(), 1), result);
            this.Write(result + "\n");
        }

        /// <summary>
        /// Special constants are matched by identity before any type test. The type tests use exact
        /// GetType equality, so a Provider whose exact type matches none of the listed classes
        /// produces an empty string.
        /// </summary>
        IEnumerable<Result<string>> PrintToString(AstInterpreter ai, Provider p, Dictionary<Provider, int> stackProvider, int currentLevel) {
            string output = "";

            if (p == Constants.NaN) {
                output = "NaN";
            }
            else if (p == Constants.NegativeInfinity) {
                output = "-Infinity";
            }
            else if (p == Constants.Nil) {
                output = "Nil";
            }
            else if (p == Constants.PositiveInfinity) {
                output = "Infinity";
            }
            else {
                Type type = p.GetType();

                if (type == typeof(FloatConstantProvider)) {
                    output = ((FloatConstantProvider)p).Value.ToString();
                }
                else if (type == typeof(IntegerConstantProvider)) {
                    output = ((IntegerConstantProvider)p).Value.ToString();
                }
                else if (type == typeof(SetProvider)) {
                    SetProvider set = (SetProvider)p;

                    // The dictionary holds only the containers on the current path from the root,
                    // each with the level where it was entered. Meeting one again means a cycle,
                    // and the marker names that level.
                    if (stackProvider.ContainsKey(set)) {
                        // The marker is the whole output here, because output is still empty at
                        // this point.
                        output += "{# Reference " + stackProvider[set] + " #}";
                    }
                    else {
                        // Registering before visiting the elements is what lets a set that
                        // contains itself be caught on the nested visit.
                        stackProvider.Add(set, currentLevel);

                        output = "{ ";
                        Result<string> result = new Result<string>();
                        bool first = true;

                        foreach (Provider value in set.Value) {
                            if (first) {
                                first = false;
                            }
                            else {
                                output += ", ";
                            }

                            // One Result holder is reused for every element, and each nested call
                            // overwrites it before it is appended.
                            yield return ai.Call<string, string>(this.PrintToString(ai, value, stackProvider, currentLevel + 1), result);
                            output += result;
                        }

                        output += " }";
                        // Removing on exit means a container reached twice through separate
                        // branches, such as two fields holding the same array, is printed in full
                        // both times rather than as a reference.
                        stackProvider.Remove(set);
                    }
                }
                else if (type == typeof(ArrayProvider)) {
                    ArrayProvider array = (ArrayProvider)p;

                    if (stackProvider.ContainsKey(array)) {
                        // Example: an array whose only element is itself is entered at level 1,
                        // and the nested visit at level 2 finds it, giving "[ [# Reference 1 #]
                        // ]".
                        output += "[# Reference " + stackProvider[array] + " #]";
                    }
                    else {
                        stackProvider.Add(array, currentLevel);

                        output = "[ ";
                        Result<string> result = new Result<string>();

                        // Indexes run from 1 to Length inclusive. A missing key prints
                        // "Undefined", so Length 3 with keys 1 and 3 holding 4 and 6 gives "[ 4,
                        // Undefined, 6 ]".
                        for (int i = 1; i <= array.Length; i++) {
                            if (i > 1) {
                                output += ", ";
                            }

                            if (array.Value.ContainsKey(i)) {
                                yield return ai.Call<string, string>(this.PrintToString(ai, array.Value[i].Provider, stackProvider, currentLevel + 1), result);
                                output += result;
                            }
                            else {
                                output += "Undefined";
                            }
                        }

                        output += " ]";

                        stackProvider.Remove(array);
                    }
                }
                else if (type == typeof(ObjectProvider)) {
                    ObjectProvider obj = (ObjectProvider)p;

                    if (stackProvider.ContainsKey(obj)) {
                        output += "{:# Reference " + stackProvider[obj] + " #:}";
                    }
                    else {
                        stackProvider.Add(obj, currentLevel);

                        output = "{: ";
                        Result<string> result = new Result<string>();
                        bool first = true;

                        // Object entries are printed in the order the dictionary enumerates them,
                        // as "\"key\": value".
                        foreach (KeyValuePair<string, ReferenceValue> pair in obj.Value) {
                            if (first) {
                                first = false;
                            }
                            else {
                                output += ", ";
                            }
                            yield return ai.Call<string, string>(this.PrintToString(ai, pair.Value.Provider, stackProvider, currentLevel + 1), result);
                            output += "\"" + pair.Key + "\": " + result;
                        }

                        output += " :}";
                        stackProvider.Remove(obj);
                    }
                }
                else if (type == typeof(NativeMethodProvider)) {
                    // Native methods have no name or parameters to show, so a fixed marker is
                    // used.
                    output = "#NativeMethod#";
                }
                else if (type == typeof(FunctionProvider)) {
                    FunctionProvider function = (FunctionProvider)p;

                    // Functions show their name and parameter names, not their body. Example:
                    // "f(a, b)".
                    output = function.MethodInfo.Name + "(";
                    bool first = true;

                    foreach (String s in function.MethodInfo.Parameters) {
                        if (first) {
                            first = false;
                        }
                        else {
                            output += ", ";
                        }

                        output += s;
                    }

                    output += ")";
                }
            }

            yield return output;
        }

        /// <summary>
        /// Walks values with the same cycle handling as PrintToString, but tags each value with its
        /// kind, for example "[Integer: 3]". For sets and arrays it also lists the entries of
        /// Property after the elements.
        /// </summary>
        IEnumerable<Result<string>> DumpToString(AstInterpreter ai, Provider p, Dictionary<Provider, int> stackProvider, int currentLevel) {
            string output = "";

            if (p == Constants.NaN) {
                output = "[Special NaN]";
            }
            else if (p == Constants.NegativeInfinity) {
                output = "[Special -Infinity]";
            }
            else if (p == Constants.Nil) {
                output = "[Nil]";
            }
            else if (p == Constants.PositiveInfinity) {
                output = "[Special Infinity]";
            }
            else {
                Type type = p.GetType();

                if (type == typeof(FloatConstantProvider)) {
                    output = "[Float: " + ((FloatConstantProvider)p).Value.ToString() + "]";
                }
                else if (type == typeof(IntegerConstantProvider)) {
                    output = "[Integer: " + ((IntegerConstantProvider)p).Value.ToString() + "]";
                }
                else if (type == typeof(SetProvider)) {
                    SetProvider set = (SetProvider)p;

                    if (stackProvider.ContainsKey(set)) {
                        // Same path-level rule as in PrintToString, rendered as "[Reference: n]".
                        output += "[Reference: " + stackProvider[set] + "]";
                    }
                    else {
                        stackProvider.Add(set, currentLevel);

                        output = "[Set: ";
                        Result<string> result = new Result<string>();
                        bool first = true;

                        foreach (Provider value in set.Value) {
                            if (first) {
                                first = false;
                            }
                            else {
                                output += ", ";
                            }
                            yield return ai.Call<string, string>(this.DumpToString(ai, value, stackProvider, currentLevel + 1), result);
                            output += result;
                        }

                        first = true;

                        // Each property renders as "{key: value}" after the set's elements.
                        foreach (KeyValuePair<string, ReferenceValue> pair in set.Property) {
                            if (first) {
                                first = false;
                            }
                            else {
                                output += ", ";
                            }
                            yield return ai.Call<string, string>(this.DumpToString(ai, pair.Value.Provider, stackProvider, currentLevel + 1), result);
                            output += "{" + pair.Key + ": " + result + "}";
                        }

                        output += "]";
                        stackProvider.Remove(set);
                    }
                }
                else if (type == typeof(ArrayProvider)) {
                    ArrayProvider array = (ArrayProvider)p;

                    if (stackProvider.ContainsKey(array)) {
                        output += "[Reference: " + stackProvider[array] + "]";
                    }
                    else {
                        stackProvider.Add(array, currentLevel);

                        // The header carries Length. Example: Length 2 with only key 1 holding 4
                        // gives "[Array(2): { 1: [Integer: 4] }, { 2 : [Undefined] } ]".
                        output = "[Array(" + array.Length + "): ";
                        Result<string> result = new Result<string>();

                        for (int i = 1; i <= array.Length; i++) {
                            if (i > 1) {
                                output += ", ";
                            }

                            if (array.Value.ContainsKey(i)) {
                                yield return ai.Call<string, string>(this.DumpToString(ai, array.Value[i].Provider, stackProvider, currentLevel + 1), result);
                                output += "{ " + i + ": " + result + " }";
                            }
                            else {
                                output += "{ " + i + " : [Undefined] }";
                            }
                        }

                        bool first = true;

                        foreach (KeyValuePair<string, ReferenceValue> pair in array.Property) {
                            if (first) {
                                first = false;
                            }
                            else {
                                output += ", ";
                            }

                            // Array properties are dumped at the same level as the elements and
                            // shown as "{ key: value }".
                            yield return ai.Call<string, string>(this.DumpToString(ai, pair.Value.Provider, stackProvider, currentLevel + 1), result);
                            output += "{ " + pair.Key + ": " + result + " }";
                        }

                        output += " ]";
                        stackProvider.Remove(array);
                    }
                }
                else if (type == typeof(ObjectProvider)) {
                    ObjectProvider obj = (ObjectProvider)p;

                    if (stackProvider.ContainsKey(obj)) {
                        output += "[Reference: " + stackProvider[obj] + "]";
                    }
                    else {
                        stackProvider.Add(obj, currentLevel);

                        // Objects list only their Value entries, each as "{ key: value }".
                        output = "[Object: ";
                        Result<string> result = new Result<string>();
                        bool first = true;

                        foreach (KeyValuePair<string, ReferenceValue> pair in obj.Value) {
                            if (first) {
                                first = false;
                            }
                            else {
                                output += ", ";
                            }

                            yield return ai.Call<string, string>(this.DumpToString(ai, pair.Value.Provider, stackProvider, currentLevel + 1), result);
                            output += "{ " + pair.Key + ": " + result + " }";
                        }

                        output += " ]";
                        stackProvider.Remove(obj);
                    }
                }
                else if (type == typeof(NativeMethodProvider)) {
                    output = "[NativeMethod]";
                }
                else if (type == typeof(FunctionProvider)) {
                    FunctionProvider function = (FunctionProvider)p;

                    // Same shape as the print form, wrapped in a "[Function ... ]" tag.
                    output = "[Function " + function.MethodInfo.Name + "(";
                    bool first = true;

                    foreach (String s in function.MethodInfo.Parameters) {
                        if (first) {
                            first = false;
                        }
                        else {
                            output += ", ";
                        }

                        output += s;
                    }

                    output += ") ]";
                }
            }

            // For any exact type not handled above, output is still the empty string.
            yield return output;
        }
    }
}
