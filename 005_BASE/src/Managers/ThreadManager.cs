using System;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>How work reaches the user interface thread (given by the user interface at start).</summary>
    public interface IThreadTool
    {
        /// <summary>Runs the action on the user interface thread and returns at once.</summary>
        void BeginInvoke(Action action);

        /// <summary>Runs the action on the user interface thread after the delay (milliseconds).</summary>
        void Push(Action action, int delay);
    }

    /// <summary>
    /// Runs work on the user interface thread or in the background. Without a registered <see cref="IThreadTool"/>
    /// (tests, console) the caller's thread stands for the user interface thread.
    /// </summary>
    public static class ThreadManager
    {
        private static IThreadTool tool;
        private static int mainThreadId = Thread.CurrentThread.ManagedThreadId;

        /// <summary>True on the user interface thread.</summary>
        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == mainThreadId;

        /// <summary>A prompt can be shown: on the user interface thread, or from a thread that can wait for it.</summary>
        public static bool CanPromptFromCurrentThread => IsMainThread || tool != null;

        /// <summary>Records the tool; the calling thread is the user interface thread.</summary>
        public static void RegisterTool(IThreadTool threadTool)
        {
            tool = threadTool;
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>Runs the action in the background.</summary>
        public static Task Execute(Action action)
        {
            return Task.Run(() => Run(action));
        }

        public static void ExecuteInBackground(Action<object> action, object state = null)
        {
            ThreadPool.QueueUserWorkItem(o => Run(() => action(o)), state);
        }

        /// <summary>
        /// Runs the action on the user interface thread: at once when already there (unless <paramref name="forceQueue"/>),
        /// otherwise waiting for it to end unless <paramref name="async"/>.
        /// </summary>
        public static void Invoke(Action action, bool async = false, bool forceQueue = false)
        {
            if (action == null)
            {
                return;
            }

            if (tool == null || (IsMainThread && !forceQueue))
            {
                action();
                return;
            }

            if (async)
            {
                tool.BeginInvoke(() => Run(action));
                return;
            }

            if (IsMainThread)
            {
                // Queued on the thread itself: waiting would block it.
                tool.BeginInvoke(() => Run(action));
                return;
            }

            Exception error = null;
            using (var done = new ManualResetEventSlim(false))
            {
                tool.BeginInvoke(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }

            if (error != null)
            {
                throw new System.Reflection.TargetInvocationException(error);
            }
        }

        /// <summary>Runs the action on the user interface thread after the delay (milliseconds).</summary>
        public static void Push(Action action, int delay = 0)
        {
            if (action == null)
            {
                return;
            }

            if (tool != null)
            {
                tool.Push(() => Run(action), delay);
                return;
            }

            Timer timer = null;
            timer = new Timer(_ =>
            {
                timer?.Dispose();
                Run(action);
            }, null, Math.Max(0, delay), Timeout.Infinite);
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
            }
        }
    }
}
