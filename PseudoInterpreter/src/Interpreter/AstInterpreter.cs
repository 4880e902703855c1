/*
 * Runs a parsed pseudocode program by walking its syntax tree. Each interpret method is an
 * iterator that yields Result steps to the StackMachine base: a child evaluation goes through
 * Call, and the code reads the child's value from a Result holder once it resumes, or through
 * Return, which passes the child's value on. The constructor registers every function and every
 * used name as a global, and Interpret then runs the top-level statements in order. Statement
 * methods yield true when a return statement ran, and blocks and loops pass that upward to stop
 * early. Expression methods yield ReferenceValues, and CallFunction swaps CurrentScope and
 * FunctionScope around each body so that GetVariable resolves the locals of the active call.
 */
using System;
using System.Collections.Generic;
using PseudoInterpreter.Ast;
using PseudoInterpreter.Recursive;

namespace PseudoInterpreter.Interpreter
{
    public sealed class AstInterpreter : StackMachine
    {
        /// <summary>
        /// Maps each global name to its ReferenceValue: program functions, names added through
        /// Expone, and every other name the program uses (starting at Nil). No shown code removes
        /// entries.
        /// </summary>
        private readonly Dictionary<string, ReferenceValue> GlobalScope = new Dictionary<string, ReferenceValue>();
        /// <summary>
        /// Holds the frames of suspended callers. CallFunction pushes the active frame before a
        /// nested call and pops it afterwards, so inside a function the stack depth is the call
        /// depth minus one.
        /// </summary>
        private readonly Stack<RuntimeMethodInfo> FunctionScope = new Stack<RuntimeMethodInfo>();
        private readonly ProgramStatement Program;

        /// <summary>
        /// Holds the frame of the function now running, or null while top-level statements run;
        /// GetVariable, CallFunction and InterpretReturnStatement read it.
        /// </summary>
        private RuntimeMethodInfo CurrentScope = null;
        /// <summary>
        /// Optional output hook for print statements. While it is null, a print statement still
        /// evaluates its argument but outputs nothing.
        /// </summary>
        private Func<AstInterpreter, ReferenceValue, IEnumerable<Result>> PrintDelegate;

        /// <summary>
        /// Locals are checked before globals, so a local hides a global of the same name, except a
        /// global function or built-in: a function's locals also list the names it calls. An
        /// unknown name throws, because every name in the program is expected to have been
        /// registered beforehand.
        /// </summary>
        internal ReferenceValue GetVariable(string name)
        {
            if (this.CurrentScope != null && this.CurrentScope.Locals.ContainsKey(name)
                && !(this.GlobalScope.ContainsKey(name) && this.GlobalScope[name].Provider is ICallProvider))
                return this.CurrentScope.Locals[name];
            if (this.GlobalScope.ContainsKey(name))
                return this.GlobalScope[name];
            throw new Exception("Variable not found (BUG in interpreter)");
        }

        /// <summary>
        /// Adds or replaces a global binding. The indexer overwrites silently, so exposing a name
        /// the program declares as a function replaces that function, whereas the constructor's Add
        /// throws on a duplicate. A provider bound here that is an ICallProvider also takes
        /// precedence over a same-named local in GetVariable.
        /// </summary>
        public void Expone(string globalName, Provider provider)
        {
            this.GlobalScope[globalName] = provider;
        }

        /// <summary>
        /// Keeps only one binding: a later call replaces the earlier delegate, and null turns
        /// printing off. The delegate receives the interpreter and the evaluated argument, and
        /// returns steps that InterpretPrintStatement runs through Call.
        /// </summary>
        public void SetPrintBinding(Func<AstInterpreter, ReferenceValue, IEnumerable<Result>> printDelegate)
        {
            this.PrintDelegate = printDelegate;
        }

        /// <summary>
        /// Runs a user function body and yields its return value, which is Nil when the body ended
        /// without a return or returned nothing.
        /// </summary>
        internal IEnumerable<Result<ReferenceValue>> CallFunction(MethodInfo functionInfo, ReferenceValue[] arguments)
        {
            // Saves the caller's frame only when there is one. Top-level code has no frame, so
            // after a call made from top level the stack is empty and CurrentScope goes back to
            // null.
            if (this.CurrentScope != null)
                this.FunctionScope.Push(this.CurrentScope);

            // Overwrites each entry of the array the caller passed with its Clone, so after the
            // call that array holds the clones. The new frame is built from those clones.
            for (var i = 0; i < arguments.Length; i++)
            {
                // Modo valor (no referencia)
                arguments[i] = arguments[i].Clone();
            }

            // Creates a fresh frame for each call, so recursive calls each get their own locals
            // and their own Result slot.
            this.CurrentScope = new RuntimeMethodInfo(functionInfo, arguments);
            // Discards the body's bool. Whether the body ended through a return or by running out,
            // the value is read from the frame's Result.
            yield return Call<ReferenceValue, bool>(InterpretStatement(functionInfo.Declaration.Body));

            // Reads Result before the caller's frame is restored, because afterwards CurrentScope
            // no longer refers to this call.
            var result = this.CurrentScope.Result ?? Constants.Nil;
            if (this.FunctionScope.Count == 0)
                this.CurrentScope = null;
            else
                this.CurrentScope = this.FunctionScope.Pop();
            yield return result;
        }

        /// <summary>
        /// Dispatches on node type. A null statement, and any node type not listed, yields false,
        /// meaning no return ran; this lets callers pass an optional body or branch straight in.
        /// </summary>
        private IEnumerable<Result<bool>> InterpretStatement(Statement statement)
        {
            if (statement == null) { yield return false; yield break; }
            switch (statement.NodeType)
            {
                case NodeType.ForStatement:
                    yield return Return(InterpretForStatement((ForStatement)statement));
                    yield break;
                case NodeType.ForEachStatement:
                    yield return Return(InterpretForEachStatement((ForEachStatement)statement));
                    yield break;
                case NodeType.IfStatement:
                    yield return Return(InterpretIfStatement((IfStatement)statement));
                    yield break;
                case NodeType.WhileStatement:
                    yield return Return(InterpretWhileStatement((WhileStatement)statement));
                    yield break;
                case NodeType.ReturnStatement:
                    yield return Return(InterpretReturnStatement((ReturnStatement)statement));
                    yield break;
                case NodeType.ExpressionStatement:
                    yield return Return(InterpretExpressionStatement((ExpressionStatement)statement));
                    yield break;
                case NodeType.BlockStatement:
                    yield return Return(InterpretBlockStatement((BlockStatement)statement));
                    yield break;
                case NodeType.PrintStatement:
                    yield return Return(InterpretPrintStatement((PrintStatement)statement));
                    yield break;
                case NodeType.RepeatStatement:
                    yield return Return(InterpretRepeatStatement((RepeatStatement)statement));
                    yield break;
                case NodeType.SwapStatement:
                    yield return Return(InterpretSwapStatement((SwapStatement)statement));
                    yield break;
                default:
                    yield return false;
                    yield break;
            }
        }

        /// <summary>
        /// Counted loop. Initial must evaluate to a variable reference, which an assignment yields;
        /// that reference is then compared with End, stepped and written back on each pass. Example
        /// with Upto, Initial i ← 1 and End 3: the tests 1≤3, 2≤3 and 3≤3 run the body three times,
        /// then i becomes 4, 4≤3 fails, and the loop ends with i left at 4.
        /// </summary>
        private IEnumerable<Result<bool>> InterpretForStatement(ForStatement statement)
        {
            Result<ReferenceValue> iterationValue = new Result<ReferenceValue>();
            // Initial is evaluated once. End is evaluated again before every
            // iteration, so a body that changes End changes how many times the loop runs.
            yield return Call<bool, ReferenceValue>(InterpretExpression(statement.Initial), iterationValue);

            ReferenceValue iterationVariable = iterationValue;
            Func<AstInterpreter, ReferenceValue, IEnumerable<Result<bool>>> condition = null;
            Func<AstInterpreter, IEnumerable<Result<ReferenceValue>>> step = null;

            // Upto tests variable ≤ End and increments; Downto tests variable ≥ End and
            // decrements. Both delegates are bound to this one reference, so each test sees the
            // value stored by the previous SetValue.
            switch (statement.IterationType)
            {
                case ForIterationType.Downto:
                    condition = iterationVariable.IsGreaterEqual;
                    step = iterationVariable.Decrement;
                    break;
                case ForIterationType.Upto:
                    condition = iterationVariable.IsLessEqual;
                    step = iterationVariable.Increment;
                    break;
            }

            Result<ReferenceValue> iterationEnd = new Result<ReferenceValue>();
            Result<bool> test = new Result<bool>();

            while (true)
            {
                yield return Call<bool, ReferenceValue>(InterpretExpression(statement.End), iterationEnd);
                // Calls the comparison on the loop variable with the freshly evaluated End, and
                // puts the outcome into test.
                yield return Call<bool, bool>(condition(this, iterationEnd), test);

                if (!test)
                    break;
                yield return Call<bool, bool>(InterpretStatement(statement.Body), test);

                // True means a return ran inside the body. The loop stops at once, passes true on,
                // and skips the step.
                if (test)
                {
                    yield return true;
                    yield break;
                }

                // The stepped value arrives in iterationValue and SetValue stores it into the
                // variable. Reusing the holder is fine because iterationVariable already keeps the
                // reference.
                yield return Call<bool, ReferenceValue>(step(this), iterationValue);
                iterationVariable.SetValue(iterationValue);
            }
            yield return false;
        }

        /// <summary>
        /// Iterates over a collection. The IterationVariable expression gives the reference to
        /// write, Iterable gives the value, and that value's GetEnumerator supplies the providers,
        /// which are stored into the variable one per pass. The iterable holder is reused, which
        /// works because the variable reference was copied out before Iterable was evaluated.
        /// </summary>
        private IEnumerable<Result<bool>> InterpretForEachStatement(ForEachStatement statement)
        {
            Result<ReferenceValue> iterable = new Result<ReferenceValue>();
            // 1. Obtenemos la variable que está iterando
            yield return Call<bool, ReferenceValue>(InterpretExpression(statement.IterationVariable), iterable);
            ReferenceValue iterationVariable = iterable;

            // 2. Obtenemos el valor sobre el que se itera
            yield return Call<bool, ReferenceValue>(InterpretExpression(statement.Iterable), iterable);

            // 3. Obtenemos el enumerador de ese valor
            Result<IEnumerator<Provider>> iteratorResult = new Result<IEnumerator<Provider>>();
            // Runs GetEnumerator as a stepped computation of its own; the enumerator it produces
            // arrives in iteratorResult.
            yield return Call<bool, IEnumerator<Provider>>(iterable.Value.GetEnumerator(this), iteratorResult);
            var iterator = iteratorResult.Value;

            Result<bool> testResult = new Result<bool>();
            // Calls MoveNext and Current directly on the C# enumerator, inside this frame, rather
            // than through the machine.
            while (iterator.MoveNext())
            {
                // E iteramos hasta que los valores no MoveNext
                iterationVariable.SetValue(iterator.Current);
                yield return Call<bool, bool>(InterpretStatement(statement.Body), testResult);
                // A return inside the body ends the loop and propagates true. In that case the
                // variable keeps its last element instead of being reset to Nil.
                if (testResult)
                {
                    yield return true;
                    yield break;
                }
            }

            // Se asigna nil para evitar que la variable tenga un valor aunque ya no tenga implicación
            iterationVariable.SetValue(Constants.Nil);

            yield return false;
        }

        /// <summary>
        /// Pre-test loop: Test is evaluated again before every pass and judged with IsTrue, so a
        /// false first test runs the body zero times. A return inside the body propagates true.
        /// </summary>
        private IEnumerable<Result<bool>> InterpretWhileStatement(WhileStatement statement)
        {
            Result<ReferenceValue> testResult = new Result<ReferenceValue>();
            Result<bool> bodyResult = new Result<bool>();
            while (true)
            {
                yield return Call<bool, ReferenceValue>(InterpretExpression(statement.Test), testResult);
                if (!testResult.Value.IsTrue())
                    break;

                yield return Call<bool, bool>(InterpretStatement(statement.Body), bodyResult);
                if (bodyResult)
                {
                    yield return true;
                    yield break;
                }
            }
            yield return false;
        }

        /// <summary>
        /// Runs the children in order and stops at the first one that reports a return, so
        /// statements after a return never run. An empty block yields false.
        /// </summary>
        private IEnumerable<Result<bool>> InterpretBlockStatement(BlockStatement statement)
        {
            Result<bool> result = new Result<bool>();
            foreach (var childStatement in statement.Body)
            {
                yield return Call<bool, bool>(InterpretStatement(childStatement), result);
                if (result)
                {
                    yield return true;
                    yield break;
                }
            }
            yield return false;
        }

        /// <summary>
        /// Judges the test value with IsTrue. Branches go through InterpretStatement, so a null
        /// Alternate yields false, and a branch's bool (true after a return) is passed on with
        /// Return.
        /// </summary>
        private IEnumerable<Result<bool>> InterpretIfStatement(IfStatement statement)
        {
            Result<ReferenceValue> test = new Result<ReferenceValue>();
            yield return Call<bool, ReferenceValue>(InterpretExpression(statement.Test), test);

            if (test.Value.IsTrue())
            {
                yield return Return(InterpretStatement(statement.Consequent));
            }

            yield return Return(InterpretStatement(statement.Alternate));
        }

        /// <summary>
        /// Stores the value in the active frame and yields true, so every enclosing block and loop
        /// stops and CallFunction reads the stored value. A bare return stores Nil.
        /// </summary>
        private IEnumerable<Result<bool>> InterpretReturnStatement(ReturnStatement statement)
        {
            if (statement.Argument != null)
            {
                Result<ReferenceValue> result = new Result<ReferenceValue>();
                yield return Call<bool, ReferenceValue>(InterpretExpression(statement.Argument), result);
                this.CurrentScope.Result = result;
            }
            else
                this.CurrentScope.Result = Constants.Nil;
            yield return true;
        }

        /// <summary>
        /// Evaluates the argument even when no delegate is bound, so calls inside it still run. A
        /// print statement never ends the enclosing function, hence the final false.
        /// </summary>
        private IEnumerable<Result<bool>> InterpretPrintStatement(PrintStatement statement)
        {
            Result<ReferenceValue> result = new Result<ReferenceValue>();
            yield return Call<bool, ReferenceValue>(InterpretExpression(statement.Argument), result);

            if (this.PrintDelegate != null)
            {
                yield return Call<bool>(this.PrintDelegate(this, result));
            }
            yield return false;
        }

        /// <summary>
        /// Exchanges the values of two locations. Both sides are evaluated to references first,
        /// then tmp keeps a clone of left's value from before left is overwritten. Example: with a
        /// = 1 and b = 2, tmp = 1, a becomes 2 and b becomes 1.
        /// </summary>
        private IEnumerable<Result<bool>> InterpretSwapStatement(SwapStatement statement)
        {
            Result<ReferenceValue> leftVariable = new Result<ReferenceValue>();
            yield return Call<bool, ReferenceValue>(this.InterpretExpression(statement.Left), leftVariable);
            var left = leftVariable.Value;

            Result<ReferenceValue> rightVariable = new Result<ReferenceValue>();
            yield return Call<bool, ReferenceValue>(this.InterpretExpression(statement.Right), rightVariable);
            var right = rightVariable.Value;

            var tmp = left.Clone();
            left.SetValue(right);
            right.SetValue(tmp);

            yield return false;
        }

        /// <summary>
        /// Post-test loop: the body always runs at least once, and the loop stops when Test becomes
        /// true, the opposite of the while loop's rule. A return inside the body propagates true
        /// before Test is evaluated.
        /// </summary>
        private IEnumerable<Result<bool>> InterpretRepeatStatement(RepeatStatement statement)
        {
            Result<bool> bodyResult = new Result<bool>();
            Result<ReferenceValue> test = new Result<ReferenceValue>();

            while (true)
            {
                yield return Call<bool, bool>(InterpretStatement(statement.Body), bodyResult);

                if (bodyResult)
                {
                    yield return true;
                    yield break;
                }

                yield return Call<bool, ReferenceValue>(InterpretExpression(statement.Test), test);
                if (test.Value.IsTrue())
                    break;
            }
            yield return false;
        }

        /// <summary>
        /// Drops the expression's value, so only its effects, such as an assignment or a call,
        /// matter. It never signals a return.
        /// </summary>
        private IEnumerable<Result<bool>> InterpretExpressionStatement(ExpressionStatement statement)
        {
            yield return Call<bool, ReferenceValue>(InterpretExpression(statement.Expression));
            yield return false;
        }

        /// <summary>
        /// Builds an array whose keys start at 1. For the initializer [7, 8, 9], the elements are
        /// stored at keys 1, 2 and 3 and Length is 3; an empty initializer gives Length 0. Elements
        /// are evaluated left to right.
        /// </summary>
        private IEnumerable<Result<ReferenceValue>> InterpretArrayInitializationExpression(ArrayInitializationExpression expression)
        {
            ArrayProvider value = new ArrayProvider();
            Result<ReferenceValue> elementResult = new Result<ReferenceValue>();

            Int32 i = 0;
            while (i < expression.Values.Count)
            {
                // Interpretamos el elemento de la expresión de inicialización
                yield return Call<ReferenceValue, ReferenceValue>(InterpretExpression(expression.Values[i]), elementResult);
                // Añadimos (con el índice que toque) el elemento al array
                value.Value.Add(i + 1, elementResult);
                ++i;
            }
            value.Length = expression.Values.Count;
            yield return (ReferenceValue)value;
        }

        /// <summary>
        /// Evaluates the elements left to right and places their Providers in a HashSet. Whether
        /// repeated values collapse into one element depends on how Provider defines Equals and
        /// GetHashCode.
        /// </summary>
        private IEnumerable<Result<ReferenceValue>> InterpretSetInitializationExpression(SetInitializationExpression expression)
        {
            var set = new HashSet<Provider>();
            Result<ReferenceValue> elementResult = new Result<ReferenceValue>();

            Int32 i = 0;
            while (i < expression.Values.Count)
            {
                // Interpretamos el elemento de la expresión de inicialización
                yield return Call<ReferenceValue, ReferenceValue>(InterpretExpression(expression.Values[i]), elementResult);
                // Añadimos el elemento al conjunto
                set.Add(elementResult.Value.Provider);
                ++i;
            }

            yield return (ReferenceValue)new SetProvider(set);
        }

        /// <summary>
        /// Evaluates the callee before the arguments, which then run left to right. The callee's
        /// holder is reused for each argument because the callee was copied out first. The callee's
        /// own Call performs the call, and its result becomes this expression's value.
        /// </summary>
        private IEnumerable<Result<ReferenceValue>> InterpretCallExpression(CallExpression expression)
        {
            Result<ReferenceValue> functionResult = new Result<ReferenceValue>();
            var arguments = new ReferenceValue[expression.Arguments.Count];

            yield return Call<ReferenceValue, ReferenceValue>(InterpretExpression(expression.Function), functionResult);
            var function = functionResult.Value;
            
            Int32 i = 0;
            while (i < arguments.Length)
            {
                // Interpretamos los argumentos que se van a pasar a la función invocada
                yield return Call<ReferenceValue, ReferenceValue>(InterpretExpression(expression.Arguments[i]), functionResult);
                arguments[i] = functionResult;
                ++i;
            }

            // Invocamos la función
            yield return Return(function.Call(this, arguments));
        }

        /// <summary>
        /// Group yields the inner value unchanged, while Ceiling and Floor hand it to the value's
        /// own Ceiling and Floor methods.
        /// </summary>
        private IEnumerable<Result<ReferenceValue>> InterpretGroupExpression(GroupExpression expression)
        {
            Result<ReferenceValue> resultGroup = new Result<ReferenceValue>();
            yield return Call<ReferenceValue, ReferenceValue>(InterpretExpression(expression.Expression), resultGroup);
            // Actuamos si es distinto de paréntesis
            switch (expression.GroupType)
            {
                case GroupType.Group:
                    yield return resultGroup;
                    yield break;
                case GroupType.Ceiling:
                    yield return Return(resultGroup.Value.Ceiling(this));
                    yield break;
                case GroupType.Floor:
                    yield return Return(resultGroup.Value.Floor(this));
                    yield break;
            }
        }

        /// <summary>
        /// Evaluates Left first. Every path yields the integer constant One or Zero, never an
        /// operand itself; for example, 0 or 5 is decided by Right's IsTrue and gives 1.
        /// </summary>
        private IEnumerable<Result<ReferenceValue>> InterpretLogicalExpression(BinaryExpression expression)
        {
            Result<ReferenceValue> leftResult = new Result<ReferenceValue>();
            yield return Call<ReferenceValue, ReferenceValue>(this.InterpretExpression(expression.Left), leftResult);
            var left = leftResult.Value;

            switch (expression.Operator)
            {
                case BinaryOperator.LogicalAnd:
                    if (!left.IsTrue())
                    {
                        yield return (ReferenceValue)Constants.Zero;
                    }
                    break;
                case BinaryOperator.LogicalOr:
                    if (left.IsTrue())
                    {
                        yield return (ReferenceValue)Constants.One;
                    }
                    break;
            }

            // Reuses the left holder for Right; left was already copied out for the tests above.
            Result<ReferenceValue> rightResult = leftResult;
            yield return Call<ReferenceValue, ReferenceValue>(this.InterpretExpression(expression.Right), rightResult);
            yield return ToIntegerConstant(rightResult.Value.IsTrue());            
        }

        /// <summary>
        /// Evaluates the operand first, then lets the value's Negate or Opposite method produce the
        /// result, which is passed on with Return.
        /// </summary>
        private IEnumerable<Result<ReferenceValue>> InterpretUnaryExpression(UnaryExpression expression)
        {
            Result<ReferenceValue> operandResult = new Result<ReferenceValue>();
            yield return Call<ReferenceValue, ReferenceValue>(this.InterpretExpression(expression.Argument), operandResult);
            var operand = operandResult.Value;

            switch (expression.Operator)
            {
                case UnaryOperator.LogicalNot:
                    yield return Return(operand.Negate(this));
                    yield break;
                case UnaryOperator.Opposite:
                    yield return Return(operand.Opposite(this));
                    yield break;
            }
        }

        /// <summary>
        /// Routes And and Or to InterpretLogicalExpression. Every other operator evaluates Left and
        /// then Right, so their effects happen in that order, and leaves the actual work to methods
        /// on the left value. Arithmetic and set-building operators pass their value on with
        /// Return.
        /// </summary>
        private IEnumerable<Result<ReferenceValue>> InterpretBinaryExpression(BinaryExpression expression)
        {
            switch (expression.Operator)
            {
                case BinaryOperator.LogicalAnd:
                case BinaryOperator.LogicalOr:
                    yield return Return(InterpretLogicalExpression(expression));
                    break;
            }
            Result<ReferenceValue> leftResult = new Result<ReferenceValue>();
            yield return Call<ReferenceValue, ReferenceValue>(this.InterpretExpression(expression.Left), leftResult);
            var left = leftResult.Value;

            // Reusing leftResult is fine because left has already been copied out of it.
            Result<ReferenceValue> rightResult = leftResult;
            yield return Call<ReferenceValue, ReferenceValue>(this.InterpretExpression(expression.Right), rightResult);
            var right = rightResult.Value;

            // Comparison and set-relation operators produce a bool, which ToIntegerConstant turns
            // into the integer constant 1 or 0.
            Result<bool> result = new Result<bool>();
            switch (expression.Operator)
            {
                // Writes through whatever reference Left evaluated to, such as a variable, an
                // indexed element or a member, and yields that reference. This is how a for loop's
                // Initial produces its loop variable.
                case BinaryOperator.Assign:
                    left.SetValue(right);
                    yield return left;
                    break;
                case BinaryOperator.Different:
                    yield return Call<ReferenceValue, bool>(left.IsDifferent(this, right), result);
                    break;
                case BinaryOperator.Equal:
                    yield return Call<ReferenceValue, bool>(left.IsEqual(this, right), result);
                    break;
                case BinaryOperator.Greater:
                    yield return Call<ReferenceValue, bool>(left.IsGreater(this, right), result);
                    break;
                case BinaryOperator.GreaterEqual:
                    yield return Call<ReferenceValue, bool>(left.IsGreaterEqual(this, right), result);
                    break;
                case BinaryOperator.Less:
                    yield return Call<ReferenceValue, bool>(left.IsLess(this, right), result);
                    break;
                case BinaryOperator.LessEqual:
                    yield return Call<ReferenceValue, bool>(left.IsLessEqual(this, right), result);
                    break;
                case BinaryOperator.Div:
                    yield return Return(left.Divide(this, right));
                    break;
                case BinaryOperator.Minus:
                    yield return Return(left.Subtract(this, right));
                    break;
                case BinaryOperator.Mult:
                    yield return Return(left.Multiply(this, right));
                    break;
                case BinaryOperator.Plus:
                    yield return Return(left.Add(this, right));
                    break;
                case BinaryOperator.Remainder:
                    yield return Return(left.Remainder(this, right));
                    break;
                case BinaryOperator.Union:
                    yield return Return(left.Union(this, right));
                    break;
                case BinaryOperator.Intersection:
                    yield return Return(left.Intersect(this, right));
                    break;
                case BinaryOperator.SetMinus:
                    yield return Return(left.SetDifference(this, right));
                    break;
                case BinaryOperator.SubsetOf:
                    // SubsetOf and SupersetOf map to the strict checks, and the Equal variants map
                    // to the non-strict IsSubsetOf and IsSupersetOf.
                    yield return Call<ReferenceValue, bool>(left.IsStrictSubsetOf(this, right), result);
                    break;
                case BinaryOperator.SupersetOf:
                    yield return Call<ReferenceValue, bool>(left.IsStrictSupersetOf(this, right), result);
                    break;
                case BinaryOperator.SubsetOfEqual:
                    yield return Call<ReferenceValue, bool>(left.IsSubsetOf(this, right), result);
                    break;
                case BinaryOperator.SupersetOfEqual:
                    yield return Call<ReferenceValue, bool>(left.IsSupersetOf(this, right), result);
                    break;
                case BinaryOperator.ElementOf:
                    yield return Call<ReferenceValue, bool>(left.BelongsTo(this, right), result);
                    break;
                case BinaryOperator.NotElementOf:
                    yield return Call<ReferenceValue, bool>(left.NotBelongsTo(this, right), result);
                    break;
            }
            yield return ToIntegerConstant(result);
        }

        /// <summary>
        /// Evaluates the array, then Start, then End, copying each out before reusing the single
        /// holder, and lets the array value's Slice build the result.
        /// </summary>
        private IEnumerable<Result<ReferenceValue>> InterpretArrayRangeExpression(ArrayRangeExpression expression)
        {
            Result<ReferenceValue> valueResult = new Result<ReferenceValue>();

            yield return Call<ReferenceValue, ReferenceValue>(InterpretExpression(expression.Array), valueResult);
            var value = valueResult.Value;
            yield return Call<ReferenceValue, ReferenceValue>(InterpretExpression(expression.Start), valueResult);
            var start = valueResult.Value;
            yield return Call<ReferenceValue, ReferenceValue>(InterpretExpression(expression.End), valueResult);
            var end = valueResult.Value;

            yield return Return(value.Slice(this, start, end));
        }

        /// <summary>
        /// Evaluates the array and then the index, and yields the reference from GetIndexedProperty
        /// directly. That reference is what Assign writes into when an indexed element is on the
        /// left.
        /// </summary>
        private IEnumerable<Result<ReferenceValue>> InterpretArrayExpression(ArrayExpression expression)
        {
            Result<ReferenceValue> valueResult = new Result<ReferenceValue>();
            yield return Call<ReferenceValue, ReferenceValue>(InterpretExpression(expression.Array), valueResult);
            var value = valueResult.Value;
            yield return Call<ReferenceValue, ReferenceValue>(InterpretExpression(expression.Index), valueResult);
            var index = valueResult.Value;

            yield return value.GetIndexedProperty(index);
        }

        /// <summary>
        /// Evaluates the object, then looks the member up by the identifier's name through
        /// GetProperty.
        /// </summary>
        private IEnumerable<Result<ReferenceValue>> InterpretMemberAccessor(MemberAccessor expression)
        {
            Result<ReferenceValue> valueResult = new Result<ReferenceValue>();
            yield return Call<ReferenceValue, ReferenceValue>(InterpretExpression(expression.Object), valueResult);
            var value = valueResult.Value;

            yield return value.GetProperty(expression.Member.Name);
        }

        /// <summary>
        /// Main expression dispatcher. Identifiers are resolved inline through GetVariable, so they
        /// need no child frame. Every node type not listed is cast to Constant.
        /// </summary>
        private IEnumerable<Result<ReferenceValue>> InterpretExpression(Expression expression)
        {
            switch (expression.NodeType)
            {
                case NodeType.ArrayInitializationExpression:
                    yield return Return(InterpretArrayInitializationExpression((ArrayInitializationExpression)expression));
                    yield break;
                case NodeType.SetInitializationExpression:
                    yield return Return(InterpretSetInitializationExpression((SetInitializationExpression)expression));
                    yield break;
                case NodeType.ArrayExpression:
                    yield return Return(InterpretArrayExpression((ArrayExpression)expression));
                    yield break;
                case NodeType.CallExpression:
                    yield return Return(InterpretCallExpression((CallExpression)expression));
                    yield break;
                case NodeType.MemberAccessor:
                    yield return Return(InterpretMemberAccessor((MemberAccessor)expression));
                    yield break;
                case NodeType.ArrayRangeExpression:
                    yield return Return(InterpretArrayRangeExpression((ArrayRangeExpression)expression));
                    yield break;
                case NodeType.BinaryExpression:
                    yield return Return(InterpretBinaryExpression((BinaryExpression)expression));
                    yield break;
                case NodeType.UnaryExpression:
                    yield return Return(InterpretUnaryExpression((UnaryExpression)expression));
                    yield break;
                case NodeType.GroupExpression:
                    yield return Return(InterpretGroupExpression((GroupExpression)expression));
                    yield break;
                case NodeType.Identifier:
                    yield return this.GetVariable(((Identifier)expression).Name);
                    yield break;
                default:
                    yield return InterpretConstant((Constant)expression);
                    yield break;
            }
        }

        /// <summary>
        /// Turns a literal node into a value. Integer, finite float and empty-set literals create a
        /// new provider at each evaluation, while infinity and nil map to shared constants. An
        /// unknown constant kind throws.
        /// </summary>
        private ReferenceValue InterpretConstant(Constant expression)
        {
            switch (expression.NodeType)
            {
                // Infinite and NaN literals map to the shared constants, so all such values use
                // the same providers as the infinity literal below.
                case NodeType.ConstantFloat:
                    {
                        double value = ((ConstantFloat)expression).Value;
                        if (double.IsNegativeInfinity(value))
                            return Constants.NegativeInfinity;
                        if (double.IsPositiveInfinity(value))
                            return Constants.PositiveInfinity;
                        if (double.IsNaN(value))
                            return Constants.NaN;
                        return new FloatConstantProvider(value);
                    }
                case NodeType.ConstantInteger:
                    return new IntegerConstantProvider(((ConstantInteger)expression).Value);
                case NodeType.ConstantInfinity:
                    return Constants.PositiveInfinity;
                case NodeType.ConstantNil:
                    return Constants.Nil;
                case NodeType.ConstantEmptySet:
                    return new SetProvider();
                default:
                    throw new Exception("Constant unknown");
            }
        }

        /// <summary>
        /// Comparisons and logical operators produce the shared integer constants One and Zero,
        /// which loops and conditionals later judge with IsTrue.
        /// </summary>
        private static ReferenceValue ToIntegerConstant(bool value)
        {
            return value ? Constants.One : Constants.Zero;
        }

        /// <summary>
        /// Functions are registered first, so a function's name is never replaced by the Nil
        /// default below. Two functions with the same name make Add throw. Every other name
        /// used anywhere in the program becomes a global starting at Nil.
        /// </summary>
        public AstInterpreter(ProgramStatement statement)
        {

            this.Program = statement;
            foreach (var function in statement.Body)
            {
                if (function.NodeType == NodeType.FunctionDeclaration)
                {
                    var functionInfo = new MethodInfo((FunctionDeclaration)function);
                    this.GlobalScope.Add(functionInfo.Name, new FunctionProvider(functionInfo));
                }
            }

            var globalVariables = MethodInfo.GetVariableUsed(statement);
            foreach (var name in globalVariables)
            {
                if (!this.GlobalScope.ContainsKey(name))
                {
                    this.GlobalScope.Add(name, Constants.Nil);
                }
            }
        }
        /// <summary>
        /// Runs the top-level statements in program order, skipping function declarations because
        /// the constructor already registered them. Each statement runs through CallImmediate, and
        /// its bool result is not used.
        /// </summary>
        public void Interpret()
        {
            foreach (var statement in this.Program.Body)
            {
                if (statement.NodeType != NodeType.FunctionDeclaration)
                    this.CallImmediate(InterpretStatement(statement));
            }
        }
    }
}
