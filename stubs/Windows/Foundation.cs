// Stand-in for Windows.Foundation (IAsyncAction, IAsyncOperation<T>) and System.WindowsRuntimeSystemExtensions
// (AsTask, GetAwaiter): WinRT async results here simply wrap a Task.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    /// <summary>
    /// Empty in this stub; WinRT's IAsyncInfo has Id, Status, ErrorCode, Cancel and Close.
    /// </summary>
    public interface IAsyncInfo
    {
    }

    public interface IAsyncAction : IAsyncInfo
    {
        void GetResults();
    }

    public interface IAsyncOperation<TResult> : IAsyncInfo
    {
        TResult GetResults();
    }

    /// <summary>An IAsyncAction over a Task.</summary>
    internal sealed class TaskAction : IAsyncAction
    {
        internal readonly Task Task;
        internal TaskAction(Task task) { Task = task; }
        public void GetResults() { Task.GetAwaiter().GetResult(); }
    }

    /// <summary>An IAsyncOperation over a Task.</summary>
    internal sealed class TaskOperation<TResult> : IAsyncOperation<TResult>
    {
        internal readonly Task<TResult> Task;
        internal TaskOperation(Task<TResult> task) { Task = task; }
        public TResult GetResults() { return Task.GetAwaiter().GetResult(); }
    }

    internal static class AsyncInfo
    {
        internal static IAsyncAction Run(Func<Task> body) { return new TaskAction(RunTask(body)); }
        internal static IAsyncOperation<T> Run<T>(Func<Task<T>> body) { return new TaskOperation<T>(RunTask(body)); }
        internal static IAsyncAction From(Action body) { return Run(() => { body(); return (Task)Task.FromResult(0); }); }
        internal static IAsyncOperation<T> From<T>(Func<T> body) { return Run(() => Task.FromResult(body())); }

        // exceptions surface through the task, as WinRT surfaces them on completion
        private static Task RunTask(Func<Task> body) { try { return body(); } catch (Exception e) { return Task.FromException(e); } }
        private static Task<T> RunTask<T>(Func<Task<T>> body) { try { return body(); } catch (Exception e) { return Task.FromException<T>(e); } }
    }
}

namespace System
{
    using global::Windows.Foundation;

    public static class WindowsRuntimeSystemExtensions
    {
        /// <summary>
        /// The cast means only actions made by this stub's AsyncInfo convert; any other
        /// IAsyncAction throws InvalidCastException, whereas the real AsTask wraps any WinRT
        /// action.
        /// </summary>
        public static Task AsTask(this IAsyncAction source) { return ((TaskAction)source).Task; }
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source) { return ((TaskOperation<TResult>)source).Task; }
        public static TaskAwaiter GetAwaiter(this IAsyncAction source) { return source.AsTask().GetAwaiter(); }
        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source) { return source.AsTask().GetAwaiter(); }
    }
}
