/*
 * Runs recursive routines, written as iterators, on an explicit stack instead of the call stack. A
 * routine requests a call by yielding the dummy Result that Call or Return hands back, and Run
 * then steps the frame that is newly pushed or replaced. A routine finishes by yielding a
 * non-dummy Result, whose value goes into the frame's result storage, or null, which resets that
 * storage to default. The caller reads the storage after it resumes, and CallImmediate drives Run
 * until the frame it pushed is popped.
 */
namespace PseudoInterpreter.Recursive
{
    using System.Collections.Generic;

    public class StackMachine
    {
        /// <summary>
        /// Pushes the callee without running it; the caller must yield the returned marker so Run
        /// moves to the callee, and it reads resultStorage once it resumes.
        /// </summary>
        public Result<T> Call<T, R>(IEnumerable<Result<R>> method, Result<R> resultStorage)
        {
            this.stack.Push(new Status { Frame = method.GetEnumerator(), ResultStorage = resultStorage });
            return new Result<T> { Dummy = true };
        }
        
        public Result<T> Call<T, R>(IEnumerable<Result<R>> method)
        {
            Result<R> dummy = new Result<R>();
            this.stack.Push(new Status { Frame = method.GetEnumerator(), ResultStorage = dummy });
            return new Result<T> { Dummy = true };
        }

        public Result<T> Call<T>(IEnumerable<Result> method)
        {
            Result dummy = new Result();
            this.stack.Push(new Status { Frame = method.GetEnumerator(), ResultStorage = dummy });
            return new Result<T> { Dummy = true };
        }

        public Result Call<R>(IEnumerable<Result<R>> method, Result<R> resultStorage)
        {
            this.stack.Push(new Status { Frame = method.GetEnumerator(), ResultStorage = resultStorage });
            return new Result { Dummy = true };
        }

        public Result Call(IEnumerable<Result> method)
        {
            Result dummy = new Result();
            this.stack.Push(new Status { Frame = method.GetEnumerator(), ResultStorage = dummy });
            return new Result { Dummy = true };
        }

        /// <summary>
        /// Tail call: swaps the current frame's enumerator for the callee's, so the callee's value
        /// lands in the storage that the current frame's caller supplied and the stack does not
        /// grow.
        /// </summary>
        public Result<T> Return<T>(IEnumerable<Result<T>> method)
        {
            this.CurrentStatus.Frame = method.GetEnumerator();
            return new Result<T> { Dummy = true };
        }

        public Result<T> Return<T,R>(IEnumerable<Result<R>> method) where R : T
        {
            this.CurrentStatus.Frame = method.GetEnumerator();
            return new Result<T> { Dummy = true };
        }

        public void CallImmediate(IEnumerable<Result> method)
        {
            // Run peeks again after popping its first frame, so on the outermost call a null
            // placeholder keeps that Peek from hitting an empty stack.
            if (this.stack.Count == 0)
            {
                this.stack.Push(null);
            }

            this.Call(method);
            this.Run();
        }

        public T CallImmediate<T>(IEnumerable<Result<T>> method)
        {
            if (this.stack.Count == 0)
            {
                this.stack.Push(null);
            }

            Result<T> returnValue = new Result<T>();
            this.Call<T, T>(method, returnValue);
            this.Run();

            return returnValue.Value;
        }

        private void Run()
        {
            // Run returns once this frame is popped, so a nested CallImmediate from inside a
            // routine runs only its own callee and leaves the outer frames to the outer Run.
            var firstStatus = this.stack.Peek();

            while (true)
            {
                this.CurrentStatus = this.stack.Peek();

                var frame = this.CurrentStatus.Frame;

                if (frame.MoveNext())
                {
                    var value = frame.Current;
                    
                    if (value != null)
                    { 
                        // A dummy means the routine just pushed or replaced a frame, so the loop
                        // continues with whatever frame is now on top.
                        if (!value.Dummy)
                        {
                            this.CurrentStatus.ResultStorage.SetValue(value.GetValue());
                            this.stack.Pop();
                            // Disposing runs the routine's pending finally and using blocks.
                            frame.Dispose();

                            if (this.CurrentStatus == firstStatus)
                            {
                                this.CurrentStatus = this.stack.Peek();
                                return;
                            }
                        }
                    }
                    else
                    {
                        this.CurrentStatus.ResultStorage.SetDefault();
                        this.stack.Pop();
                        frame.Dispose();

                        if (this.CurrentStatus == firstStatus)
                        {
                            this.CurrentStatus = this.stack.Peek();
                            return;
                        }
                    }
                }
                else
                {
                    // A routine that ends without yielding a result leaves its storage untouched.
                    this.stack.Pop();

                    if (this.CurrentStatus == firstStatus)
                    {
                        this.CurrentStatus = this.stack.Peek();
                        return;
                    }
                }
            }
        }

        private Stack<Status> stack = new Stack<Status>();
        
        private sealed class Status
        {
            public IEnumerator<ResultBase> Frame;
            public ResultBase ResultStorage;
        }
        
        private Status CurrentStatus = null;
    }
}
