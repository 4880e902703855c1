/*
 * Wraps the values that iterator routines yield back to the stack machine. A Result with Dummy set
 * marks a call or tail call the routine has just requested. Any other yielded Result carries the
 * routine's return value, or none for the plain Result. ResultBase lets the machine store or reset
 * values without knowing T.
 */
namespace PseudoInterpreter.Recursive
{
    using System.ComponentModel;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class ResultBase
    {
        /// <summary>
        /// True only on the markers that StackMachine creates for Call and Return; the constructors
        /// here set it false, so a Result built in routine code counts as a finished return.
        /// </summary>
        internal bool Dummy;

        protected ResultBase()
        {
            
        }

        internal abstract void SetValue(object obj);

        internal abstract void SetDefault();

        internal virtual object GetValue()
        {
            return null;
        }
    }

    public sealed class Result : ResultBase
    {
        public Result()
        {
            this.Dummy = false;
        }

        internal override void SetValue(object obj)
        {
        }

        internal override void SetDefault()
        {
        }
    }

    public sealed class Result<T> : ResultBase
    {
        private T value;

        public static Result<T> Create(T result)
        {
            return new Result<T>(result);
        }

        public Result(T result)
        {
            this.Dummy = false;
            this.value = result;
        }

        public Result()
        {
            this.Dummy = false;
        }

        public T Value { get { return this.value; } }

        internal override void SetDefault()
        {
            this.value = default(T);
        }

        public static implicit operator Result<T>(T result)
        {
            return new Result<T>(result);
        }

        public static implicit operator T(Result<T> result)
        {
            return result.value;
        }

        internal override object GetValue()
        {
            return this.value;
        }

        internal override void SetValue(object obj)
        {
            this.value = (T)obj;
        }
    }
}
