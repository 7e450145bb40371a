using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Jam.Diagnostics;
using Jam.ProcessControlling.Controllers;
using Jam.ProcessControlling.Exceptions;
using Jam.ProcessControlling.Processes;
using Jam.Synchronization.CommandQueue;
using Jam.Synchronization.CommandQueue.Commands;
using Jam.Synchronization.CommandQueue.ExceptionHandling;
using Jam.Utils;
using Xunit;

namespace Jam.Tests
{
    public class ProcessTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "jamproc_" + Guid.NewGuid().ToString("N").Substring(0, 8));

        // The workers log errors through SimpleWindowsEventLog: under Mono that needs the file-backed
        // event log and, as in a program, a log name.
        static ProcessTests()
        {
            DiagnosticsEventLogTests.UseFileBackedEventLog();
        }

        public ProcessTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        /// <summary>Writes an executable shell script with a name no other process has.</summary>
        private string Script(string pBody)
        {
            var path = Path.Combine(_folder, "jam" + Guid.NewGuid().ToString("N").Substring(0, 10));
            File.WriteAllText(path, "#!/bin/sh\n" + pBody + "\n");
            Process.Start(new ProcessStartInfo("/bin/chmod", "+x " + path) { UseShellExecute = false }).WaitForExit();
            return path;
        }

        private SingleConsoleProcessController ConsoleController(string pScript, string pReadySignal, int pWaitSeconds = 10)
        {
            return new SingleConsoleProcessController(new SingleConsoleProcessControllerConfig
            {
                ControllerDisplayName = "test",
                ProcessDirectory = _folder,
                ProcessFileName = Path.GetFileName(pScript),
                ReadySignal = pReadySignal,
                WaitTimeout = TimeSpan.FromSeconds(pWaitSeconds)
            });
        }

        [Fact]
        public void ProcessHostControllerRestartsAnExitedChildUntilDeclined()
        {
            var script = Script("sleep 0.5");
            var exits = 0;
            using (var host = new ProcessHostController(script))
            {
                host.UnexpectedExit += (s, e) => e.Value = Interlocked.Increment(ref exits) < 2;
                var first = host.Process;
                Assert.True(TestEnvironment.WaitUntil(() => host.Process != first));
                Assert.True(TestEnvironment.WaitUntil(() => exits == 2));
                Thread.Sleep(300);
                Assert.True(host.Process.HasExited);
                Assert.Equal(2, exits);
            }
        }

        [Fact]
        public void ProcessHostControllerDisposesAfterADeclinedRestart()
        {
            var script = Script("exit 0");
            var declined = new ManualResetEventSlim();
            var host = new ProcessHostController(new ProcessStartInfo(script) { UseShellExecute = false, CreateNoWindow = false });
            host.UnexpectedExit += (s, e) => { e.Value = false; declined.Set(); };
            Assert.True(declined.Wait(10000));
            host.Dispose();
        }

        [Fact]
        public void ConsoleControllerIsReadyOnTheReadyLineAndStops()
        {
            var script = Script("echo starting\nsleep 0.2\necho READY\nexec sleep 30");
            using (var controller = ConsoleController(script, "^READY$"))
            {
                var lines = new ConcurrentQueue<string>();
                controller.OutputDataReceived += (s, e) => lines.Enqueue(e.Message);
                var unexpected = false;
                controller.ProcessExitedUnexpectedly += (s, e) => unexpected = true;

                Assert.True(controller.StartAndWaitForReady());
                Assert.True(controller.IsProcessReadySignalReceived);
                Assert.Equal(new[] { "starting", "READY" }, lines.ToArray());

                Assert.True(controller.StopAndWaitForExit());
                Assert.False(unexpected);
            }
        }

        [Fact]
        public void ConsoleControllerTimesOutWithoutReadyLine()
        {
            var script = Script("echo starting\nexec sleep 30");
            using (var controller = ConsoleController(script, "^READY$", 1))
            {
                Assert.Throws<TimeoutException>(() => controller.StartAndWaitForReady());
                Assert.True(controller.KillAndWaitForExit());
            }
        }

        [Fact]
        public void ConsoleControllerReportsAnUnexpectedExitWithTheLastErrorLines()
        {
            // The program exits once the test has seen its last error line.
            var script = Script("for i in 01 02 03 04 05 06 07 08 09 10 11 12; do echo line$i >&2; done\nwhile [ ! -e go ]; do sleep 0.1; done\nexit 3");
            using (var controller = ConsoleController(script, null))
            {
                string message = null;
                var exited = new ManualResetEventSlim();
                controller.ErrorDataReceived += (s, e) => { if (e.Message == "line12") File.WriteAllText(Path.Combine(_folder, "go"), ""); };
                controller.ProcessExitedUnexpectedly += (s, e) => { message = e.Message; exited.Set(); };
                Assert.True(controller.Start());
                Assert.True(exited.Wait(20000));
                Assert.Contains("line03", message);
                Assert.Contains("line12", message);
                Assert.DoesNotContain("line02", message);
            }
        }

        [Fact]
        public void ConsoleControllerThrowsWhenTheProgramCannotStart()
        {
            using (var controller = ConsoleController(Path.Combine(_folder, "missing"), null))
            {
                Assert.Throws<ProcessControllingException>(() => controller.Start());
            }
        }

        private sealed class RefusingProcess : IControlledProcess
        {
            public Guid InternalId { get; } = Guid.NewGuid();
            public ControlledProcessStates State => ControlledProcessStates.Created;
            public bool IsProcessExitSignalReceived => false;
            public bool IsLifeSpanElapsed => false;
            public event EventHandler<BoolEventArgs> ProcessExited { add { } remove { } }
            public bool Start() => false;
            public bool Stop() => true;
            public bool Kill() => true;
            public bool CheckIsRunning() => false;
            public bool CheckIsMemoryLimitExceeded() => false;
            public void Dispose() { }
        }

        private sealed class RefusingController : SingleProcessControllerBase<RefusingProcess>
        {
            public RefusingController() : base(new SingleProcessControllerConfig()) { }
            protected override RefusingProcess CreateControlledProcess() => new RefusingProcess();
        }

        [Fact]
        public void SingleControllerStartReturnsTheResultOfTheProcessStart()
        {
            using (var controller = new RefusingController())
            {
                Assert.False(controller.Start());
            }
        }

        private sealed class Pool : MultiProcessControllerBase<ControlledConsoleProcess>
        {
            private readonly string _script;
            private int _created;

            public Pool(string pScript, MultiProcessControllerConfiguration pConfig)
                : base(new MultiProcessControllerStartupConfig { ProcessControllerId = "pool" }, pConfig)
            {
                _script = pScript;
            }

            public Guid FirstId { get; private set; }

            public Guid[] Ids => CurrentControlledProcesses.Where(x => !x.Value.IsProcessExitSignalReceived).Select(x => x.Key).ToArray();

            // A command makes the worker run its watch (PreHandleCommand) at once.
            public void Poke() => EnqueueCommand(new QueuedCommandAction(() => { }, "Poke"));

            public override bool Stop()
            {
                StopAndFinish(true);
                return true;
            }

            protected override ControlledConsoleProcess CreateProcess()
            {
                var id = Guid.NewGuid();
                if (_created == 0)
                    FirstId = id;
                return new ControlledConsoleProcess(new ControlledConsoleProcessConfig
                {
                    InternalProcessId = id,
                    ProcessStartInfo = new ProcessStartInfo(_script) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true },
                    // Only the first process gets the limits, so exactly one recycle happens.
                    ProcessMemoryLimitInMb = _created == 0 ? Config.ProcessRecycleMemoryLimitInMb : 0,
                    ProcessMaxLifeSpan = _created++ == 0 ? Config.ProcessRecycleMaxLifeSpan : TimeSpan.Zero
                });
            }
        }

        private Guid WaitForOneProcessOtherThan(Pool pPool, Guid pOld)
        {
            Guid[] ids = null;
            Assert.True(TestEnvironment.WaitUntil(() => { pPool.Poke(); ids = pPool.Ids; return ids.Length == 1 && ids[0] != pOld; }));
            return ids[0];
        }

        [Fact]
        public void PoolKeepsOneProcessAliveAfterAKill()
        {
            using (var pool = new Pool(Script("exec sleep 30"), new MultiProcessControllerConfiguration { KeepAtLeastOneProcessRunning = true }))
            {
                Assert.True(pool.StartAndWaitForReady());
                var first = WaitForOneProcessOtherThan(pool, Guid.Empty);
                Assert.True(pool.EnqueueKillProcessCommand(first));
                WaitForOneProcessOtherThan(pool, first);
                Assert.Equal(0, pool.UnexpectedProcessExitCount);
                Assert.True(pool.StopAndWaitForExit());
                Assert.Empty(pool.Ids);
            }

            // A program that cannot start is tried up to the failure threshold, and the pool still
            // stops.
            using (var broken = new Pool(Path.Combine(_folder, "missing"), new MultiProcessControllerConfiguration { KeepAtLeastOneProcessRunning = true, WaitTimeout = TimeSpan.FromSeconds(5) }))
            {
                Assert.True(broken.Start());
                Assert.True(TestEnvironment.WaitUntil(() => { broken.Poke(); return broken.UnexpectedProcessExitCount == 5; }));
                Assert.True(broken.StopAndWaitForExit());
            }
        }

        [Fact]
        public void PoolRecyclesAProcessAboveItsLifeSpanOrMemoryLimit()
        {
            var configs = new[]
            {
                new MultiProcessControllerConfiguration { KeepAtLeastOneProcessRunning = true, ProcessRecycleMaxLifeSpan = TimeSpan.FromSeconds(1) },
                new MultiProcessControllerConfiguration { KeepAtLeastOneProcessRunning = true, ProcessRecycleMemoryLimitInMb = 1 }
            };
            foreach (var config in configs)
            {
                using (var pool = new Pool(Script("exec sleep 30"), config))
                {
                    Assert.True(pool.Start());
                    Assert.True(TestEnvironment.WaitUntil(() => pool.FirstId != Guid.Empty));
                    WaitForOneProcessOtherThan(pool, pool.FirstId);
                    Assert.Equal(0, pool.UnexpectedProcessExitCount);
                    Assert.True(pool.KillAndWaitForExit());
                }
            }
        }

        private sealed class Worker : QueuedCommandWorker
        {
            public Worker(string pId, int pThreads = 1, bool pStopOnError = true) : base(pId, pStopOnError)
            {
                NumberOfThreads = pThreads;
            }

            public bool Enqueue(Action pAction, string pName) => EnqueueCommand(new QueuedCommandAction(pAction, pName));

            public bool EnqueueAsync(Func<System.Threading.Tasks.Task> pAction, string pName) => EnqueueCommand(new QueuedCommandAsync(pAction, pName));

            protected override bool InitializeBeforeStart() => true;
            protected override void PreHandleCommand() { }
            protected override void CleanUpBeforeStop(bool pWaitTillFinished) { }
            protected override void CleanUpAfterStop(bool pWaitTillFinished) => AfterStop?.Invoke();

            public Action AfterStop;
        }

        [Fact]
        public void WorkerRunsCommandsInOrderOnItsThreadAndReportsErrors()
        {
            using (var worker = new Worker("id"))
            {
                var done = new ConcurrentQueue<string>();
                CommandWorkerExceptionOccured error = null;
                worker.OnCommandWorkerExceptionOccured += (s, e) => error = e;
                Assert.True(worker.Start());
                for (var i = 0; i < 3; i++)
                {
                    var n = i;
                    worker.Enqueue(() => done.Enqueue(n + "@" + Thread.CurrentThread.Name), "Work");
                }
                worker.Enqueue(() => throw new FormatException("bad"), "Broken");
                Assert.True(TestEnvironment.WaitUntil(() => error != null));
                Assert.Equal(new[] { "0@id-Thread#0", "1@id-Thread#0", "2@id-Thread#0" }, done.ToArray());
                var handlingException = Assert.IsType<CommandHandlingException>(error.Exception);
                Assert.Equal("Broken", handlingException.CommandName);
                Assert.IsType<FormatException>(handlingException.InnerException);
                Assert.True(error.IsStopping);

                // The error stopped the worker, so it starts again.
                Assert.True(TestEnvironment.WaitUntil(() => !worker.IsWorkerRunning));
                Assert.True(worker.Start());
                Assert.True(worker.Enqueue(() => done.Enqueue("again"), "Work"));
                Assert.True(TestEnvironment.WaitUntil(() => done.Contains("again")));
            }

            // A Start right after a Stop that did not wait lets that stop's cleanup end first, so
            // the cleanup cannot clear the new threads or mark the worker stopped.
            using (var worker = new Worker("restart"))
            {
                var cleaned = false;
                var ran = false;
                worker.AfterStop = () => { Thread.Sleep(300); cleaned = true; };
                Assert.True(worker.Start());
                worker.Stop();
                Assert.True(worker.Start());
                Assert.True(cleaned);
                Assert.True(worker.IsWorkerRunning);
                Assert.True(worker.Enqueue(() => ran = true, "Work"));
                Assert.True(TestEnvironment.WaitUntil(() => ran));
            }

            // An asynchronous command's error after its first await is reported the same way.
            using (var worker = new Worker("async"))
            {
                CommandWorkerExceptionOccured error = null;
                worker.OnCommandWorkerExceptionOccured += (s, e) => error = e;
                Assert.True(worker.Start());
                worker.EnqueueAsync(async () => { await System.Threading.Tasks.Task.Delay(50); throw new FormatException("late"); }, "Late");
                Assert.True(TestEnvironment.WaitUntil(() => error != null));
                Assert.IsType<FormatException>(error.Exception.InnerException);
            }
        }

        [Fact]
        public void StopAndFinishRunsEachRemainingCommandOnceWithTwoThreads()
        {
            var worker = new Worker("two", 2);
            var gate = new ManualResetEventSlim();
            var busy = 0;
            var runs = 0;
            Assert.True(worker.Start());
            for (var i = 0; i < 2; i++)
                worker.Enqueue(() => { Interlocked.Increment(ref busy); gate.Wait(); }, "Block");
            Assert.True(TestEnvironment.WaitUntil(() => busy == 2));
            for (var i = 0; i < 3; i++)
                worker.Enqueue(() => { Interlocked.Increment(ref runs); Thread.Sleep(50); }, "Count");
            new Thread(() => { Thread.Sleep(200); gate.Set(); }).Start();
            worker.StopAndFinish(true);
            worker.Dispose();
            Assert.Equal(3, runs);
        }

        [Fact]
        public void ThreadPoolRunsTasksAndCancelsARunningOne()
        {
            var pool = new CustomizableThreadPool(2);
            var started = new ManualResetEventSlim();
            var sawCancel = false;
            var count = 0;
            pool.QueueTask(r =>
            {
                started.Set();
                while (!r.Cancel)
                    Thread.Sleep(10);
                sawCancel = true;
            });
            Assert.True(started.Wait(5000));
            pool.AbortTasks();
            for (var i = 0; i < 5; i++)
                pool.QueueTask(r => Interlocked.Increment(ref count));
            Assert.True(TestEnvironment.WaitUntil(() => sawCancel && count == 5, 5000));
            Thread.Sleep(100);
            pool.Dispose();
            Assert.Equal(5, count);

            // A task that throws leaves its worker running, and Dispose waits for a busy worker.
            var single = new CustomizableThreadPool(1);
            var busy = new ManualResetEventSlim();
            var done = 0;
            single.QueueTask(r => { throw new InvalidOperationException(); });
            single.QueueTask(r => { busy.Set(); Thread.Sleep(200); Interlocked.Increment(ref done); });
            Assert.True(busy.Wait(5000));
            single.Dispose();
            Assert.Equal(1, done);
        }
    }
}
