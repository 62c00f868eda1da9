/*
 * Base grain with two background helpers keyed by string id. Batch queues items and hands them to
 * an action from a one-shot timer that re-arms after each run. StartTask runs an action with
 * Task.Run under a fresh cancellation token. Each task id has a reset event that is set when its
 * run ends, so starting or stopping waits on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Orleans;

namespace Fit.Flazor
{
    public abstract class FlazorGrain : Grain
    {
        class BatchData
        {
            public Timer Timer { get; init; }
            public object SyncObject { get; } = new object();
            public List<object> Queue { get; } = new();
        }
        /// <summary>
        /// One entry per batchId, created with its timer on the first Batch call for that id;
        /// nothing here removes it.
        /// </summary>
        readonly Dictionary<string, BatchData> batches = new();

        class TaskData
        {
            public CancellationTokenSource CancellationTokenSource { get; set; }
            public ManualResetEventSlim ResetEvent { get; } = new ManualResetEventSlim();
        }
        readonly Dictionary<string, TaskData> tasks = new();

        protected void Batch<T>(string batchId, TimeSpan interval, T item, Func<List<T>, Task> action)
        {
            BatchData data;
            lock (batches)
            {
                if (!batches.TryGetValue(batchId, out data))
                {
                    data = new BatchData
                    {
                        Timer = new Timer(async _ =>
                        {
                            try
                            {
                                var items = new List<T>();
                                lock (data.SyncObject)
                                {
                                    // Returning here still runs the finally block, so an idle
                                    // batch keeps re-arming and checking every interval.
                                    if (data.Queue.Count == 0) return;
                                    items.AddRange(data.Queue.OfType<T>());
                                    data.Queue.Clear();
                                }
                                await action.Invoke(items);
                            }
                            catch (Exception ex)
                            {
                                // As in StartTask: the timer's callback has no caller to take the
                                // exception, which would end the process.
                                NLog.LogManager.GetCurrentClassLogger().Error(ex);
                            }
                            finally
                            {
                                // Period zero makes the timer one-shot, and re-arming only after
                                // the action ends keeps runs from overlapping. With a 2 s interval
                                // and a 5 s action, the next run starts 2 s after it ends.
                                data.Timer.Change(interval, TimeSpan.Zero);
                            }
                        })
                    };
                    batches[batchId] = data;
                    // First arm of the timer; the single-argument Timer constructor leaves it
                    // unstarted.
                    data.Timer.Change(interval, TimeSpan.Zero);
                }
                lock (data.SyncObject)
                {
                    data.Queue.Add(item);
                }
            }
        }

        protected void StartTask(string taskId, Func<CancellationToken, Task> action)
        {
            if (!tasks.TryGetValue(taskId, out var item))
            {
                item = new TaskData();
                tasks[taskId] = item;
            }
            else
            {
                // Blocks the calling thread until the previous run for this id has ended; without
                // an earlier StopTask this waits for it to finish on its own.
                item.ResetEvent.Wait();
            }
            // Stays unsignalled while the new run is in progress; the task's finally block sets it
            // again.
            item.ResetEvent.Reset();
            var cts = new CancellationTokenSource();
            item.CancellationTokenSource = cts;
            Task.Run(async () =>
            {
                try
                {
                    await action.Invoke(cts.Token);
                }
                catch (TaskCanceledException)
                {
                }
                catch (Exception ex)
                {
                    NLog.LogManager.GetCurrentClassLogger().Error(ex);
                }
                finally
                {
                    item.ResetEvent.Set();
                }
            });
        }

        protected void StopAllTasks()
        {
            foreach (var item in tasks.Values)
            {
                item.CancellationTokenSource.Cancel();
                // Cancels and then waits for each task in turn, so the method returns only once
                // every started action has finished.
                item.ResetEvent.Wait();
            }
        }
        protected void StopTask(string taskId)
        {
            if (tasks.TryGetValue(taskId, out var item))
            {
                item.CancellationTokenSource.Cancel();
            }
        }
    }
}
