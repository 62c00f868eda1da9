/*
 * Runs queued async jobs on a fixed number of background worker threads. Jobs sit in a stack of
 * FIFO queues guarded by one lock, and workers take from the topmost non-empty queue. A priority
 * batch pushes a new queue on top, so it runs before jobs already waiting. Start creates the
 * workers, Suspend and Resume pause them between jobs, and Stop cancels, wakes and joins them,
 * then discards pending jobs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.OrderCreator;

/// <summary>
/// Processes tasks.
/// </summary>
/// <remarks>
/// <para>Tasks are processed in the same order in which they are enqueued.</para>
/// <para>
/// It is possible to enqueue tasks with priority - that is the tasks inserted are run before any other
/// non-priority tasks are run.
/// </para>
/// </remarks>
internal class Processor
{
    private readonly object locker = new();

    private readonly ManualResetEventSlim processingEnabled = new(true);

    private readonly Stack<Queue<Func<Task>>> queue = new();

    private readonly ManualResetEventSlim queueUpdated = new(false);

    private readonly List<Thread> threads = new();

    private CancellationTokenSource cancellationTokenSource = new();

    public void Clear()
    {
        lock (locker)
        {
            queue.Clear();
        }
    }

    public void Enqueue(bool priority, IEnumerable<Func<Task>> items)
    {
        lock (locker)
        {
            // A non-priority batch is appended to whatever queue is on top. E.g. Enqueue(false,
            // [A, B]), then Enqueue(true, [C]), then Enqueue(false, [D]) leaves [C, D] above [A,
            // B], so a single worker runs C, D, A, B.
            if (priority || queue.Count == 0)
            {
                queue.Push(new Queue<Func<Task>>());
            }

            var current = queue.Peek();
            foreach (var item in items)
            {
                current.Enqueue(item);
            }
        }

        queueUpdated.Set();
    }

    public void Enqueue(bool priority, Func<Task> item) => Enqueue(priority, new[] { item });

    public bool IsEmpty()
    {
        lock (locker)
        {
            // Queues drained by workers stay on the stack until Dequeue pops them, so a non-empty
            // stack can still hold no jobs.
            return queue.Count == 0 || queue.All(x => x.Count == 0);
        }
    }

    public void Resume() => processingEnabled.Set();

    public void Start(int maxDegreeOfParallelism)
    {
        threads.Clear();

        cancellationTokenSource = new CancellationTokenSource();
        queueUpdated.Reset();
        processingEnabled.Set();
        for (var i = 0; i < maxDegreeOfParallelism; i++)
        {
            var thread = new Thread(async () => await Execute()) { IsBackground = true };
            threads.Add(thread);
            thread.Start();
        }
    }

    public void Stop()
    {
        cancellationTokenSource.Cancel();
        queueUpdated.Set();
        processingEnabled.Set();
        foreach (var thread in threads)
        {
            thread.Join();
        }

        Clear();
    }

    public void Suspend() => processingEnabled.Reset();

    /// <summary>
    /// The caller must first check under the same lock that some queue holds a job; otherwise Peek
    /// on the emptied stack throws.
    /// </summary>
    private Func<Task> Dequeue()
    {
        lock (locker)
        {
            // Remove all empty queues from the stack.
            while (queue.Peek().Count == 0)
            {
                queue.Pop();
            }

            return queue.Peek().Dequeue();
        }
    }

    private async Task Execute()
    {
        var cancellationToken = cancellationTokenSource.Token;
        while (!cancellationToken.IsCancellationRequested)
        {
            Func<Task>? task = null;
            lock (locker)
            {
                // IsEmpty takes the lock again, which Monitor allows on the owning thread.
                // Checking and dequeuing under one lock keeps two workers from both taking the
                // last job.
                if (!IsEmpty())
                {
                    task = Dequeue();
                }
            }

            if (task != null)
            {
                try
                {
                    await task();
                }
                catch (Exception e)
                {
                    // A failing job must not end the worker; it is logged and the next job is
                    // taken as usual.
                    NLog.LogManager.GetCurrentClassLogger().Error(e);
                }
            }
            else
            {
                try
                {
                    queueUpdated.Wait(cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    break;
                }

                // Reset after waking, so the next idle wait blocks until a later Enqueue. Jobs
                // added in between are still found, because the loop checks the queue before it
                // waits.
                queueUpdated.Reset();
            }

            try
            {
                // Suspend takes effect here, once the current job is done. Stop sets this event
                // and cancels the token, so a paused worker leaves the loop.
                processingEnabled.Wait(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }
}
