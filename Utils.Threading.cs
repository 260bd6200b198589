using System;
using System.Collections.Generic;
using System.Threading;

namespace geo
{
    public static partial class Utils
    {
        public static class Threading
        {
            /// <summary>
            /// A piece of work for a ManagedThread, with the callback told its id once the work is
            /// done. Both run on the worker thread.
            /// </summary>
            public class ThreadTask
            {
                public Action work;
                public Action<int> onFinished;
                public int id;

                public ThreadTask(Action work, Action<int> onFinished, int id)
                {
                    this.work = work;
                    this.onFinished = onFinished;
                    this.id = id;
                }
            }

            /// <summary>
            /// A worker thread that runs its tasks one after the other, in the order they were
            /// added. Kill lets it stop once its tasks are done; KillImmediately drops them.
            /// </summary>
            public class ManagedThread
            {
                private Thread thread;
                private Queue<ThreadTask> tasks = new Queue<ThreadTask>();
                private object tasksLock = new object();
                private bool killed;
                private bool killedImmediately;

                public ManagedThread(ThreadPriority priority)
                {
                    thread = new Thread(Run);
                    thread.Priority = priority;
                    thread.Start();
                }

                public void AddTask(ThreadTask task)
                {
                    lock (tasksLock)
                    {
                        tasks.Enqueue(task);
                        Monitor.Pulse(tasksLock);
                    }
                }

                /// <summary>
                /// The thread ends once the tasks already added are done. It does not wait for
                /// that, so a task's own onFinished may call it.
                /// </summary>
                public void Kill()
                {
                    lock (tasksLock)
                    {
                        killed = true;
                        Monitor.Pulse(tasksLock);
                    }
                }

                /// <summary>
                /// Cancels the thread: the tasks not started are dropped, and the task running now
                /// gets no onFinished call once this returns. The running work itself cannot be
                /// interrupted (this runtime has no Thread.Abort), so it runs to its end unheard.
                /// </summary>
                public void KillImmediately()
                {
                    lock (tasksLock)
                    {
                        killedImmediately = true;
                        tasks.Clear();
                        Monitor.Pulse(tasksLock);
                    }
                }

                private void Run()
                {
                    while (true)
                    {
                        ThreadTask task;
                        lock (tasksLock)
                        {
                            while (tasks.Count == 0 && !killed && !killedImmediately)
                                Monitor.Wait(tasksLock);
                            if (killedImmediately || tasks.Count == 0)
                                return;
                            task = tasks.Dequeue();
                        }

                        task.work();

                        // The lock makes the cancel check and the callback one step, so
                        // KillImmediately either comes before both or after the callback.
                        lock (tasksLock)
                        {
                            if (killedImmediately)
                                return;
                            task.onFinished(task.id);
                        }
                    }
                }
            }
        }
    }
}
