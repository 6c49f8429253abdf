/*
 * Defines how a controlling process and worker processes exchange commands over named pipes. The
 * worker side registers a handler for each command name, and each handler writes a text reply. The
 * client side addresses the pipe named "Worker_" plus the worker name and sends "ACTION;" or
 * "ACTION,args;". It counts a call as successful only when a reply arrives in time and equals
 * "OK". A log4net appender that echoes Info-and-above events to the console is also included.
 */
using RalveLix.Configuration;
using log4net;
using log4net.Core;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO.Pipes;
using System.Runtime.InteropServices;

namespace RalveLix.Server
{
    /// <summary>
    /// Negative values are failures, zero is success, and positive values are the remaining states.
    /// </summary>
    public enum DataSubmitResult
    {
        Failure = -2,
        PermanentFailure = -1,
        Success = 0,
        TemporaryFailure = 1,
        Paused = 2
    }

    [ComVisible(false)]
    public class WorkerPipeServer : PipeServer
    {
        protected StreamString _ss;

        protected WorkerBase _worker;

        public WorkerPipeServer(WorkerBase worker)
        {
            _worker = worker;
            // Builds the same "Worker_" plus name that WorkerPipeClient.NotifyWorker targets, so a
            // client and a worker only meet when their worker names match.
            nameFormat = "Worker_" + worker.WorkerName;

            // Replies "NG" rather than staying silent when the worker is not running, so
            // WorkerPipeClient.Running returns false in both that case and the no-reply case.
            Actions.Add("RUNNING", (ss, Log, args) =>
            {
                if (_worker.Running)
                {
                    ss.WriteString("OK");
                }
                else
                {
                    ss.WriteString("NG");
                }
            });

            Actions.Add("SHUTDOWN", delegate (StreamString ss, ILog Log, string[] args)
            {
                // The reply goes out before Shutdown runs, so the client gets "OK" even if
                // shutting down takes time or ends the process.
                ss.WriteString("OK");
                _worker.Shutdown();
            });

            Actions.Add("CACHE_FILE", delegate (StreamString ss, ILog Log, string[] args)
            {
                ss.WriteString("OK");
                // Takes only the first argument as the file name; extra comma-separated arguments
                // are ignored.
                _worker.CacheFile(args[0]);
            });

            Actions.Add("UNCACHE_FILE", delegate (StreamString ss, ILog Log, string[] args)
            {
                ss.WriteString("OK");
                _worker.UnCacheFile(args[0]);
            });

            Actions.Add("REFRESH_CACHE", delegate (StreamString ss, ILog Log, string[] args)
            {
                ss.WriteString("OK");
                _worker.RefreshCache();
            });

            Actions.Add("PAUSE", delegate (StreamString ss, ILog Log, string[] args)
            {
                // Unlike the other handlers, this one replies only after Pause returns, so the
                // client waits for the pause itself; WorkerPipeClient.Pause allows 40000 ms for
                // this.
                _worker.Pause();
                ss.WriteString("OK");
            });

            Actions.Add("RESUME", delegate (StreamString ss, ILog Log, string[] args)
            {
                ss.WriteString("OK");
                _worker.Resume();
            });
        }
    }

    public class WorkerPipeClient : PipeClient
    {
        protected string _workerName;

        public Process Process { get; set; }
        public String WorkerName { get { return _workerName; } }

        public WorkerPipeClient(string workerName)
        {
            _workerName = workerName;
        }

        public string ExeName { get { return ProcessName + ".exe"; } }

        public string ProcessName { get { return "Server." + _workerName + "Worker"; } }

        protected bool NotifyWorker(string notice, out string result, int timeoutMilliseconds = 100)
        {            
            // The default 100 ms timeout applies to every command except Pause.
            return SendRequestEx("Worker_" + _workerName, notice, timeoutMilliseconds, out result);
        }

        /// <summary>
        /// For example, "CACHE_FILE" with argument "\"a.txt\"" sends CACHE_FILE,"a.txt"; while
        /// "RUNNING" with no arguments sends RUNNING;.
        /// </summary>
        protected bool NotifyAction(string action, int timeoutMilliseconds, params string[] args)
        {
            string result;
            string format = "{0},{1};";
            if (args.Length == 0)
            {
                format = "{0};";
            }

            if (NotifyWorker(string.Format(format, action, string.Join(",", args)), out result, timeoutMilliseconds) &&
                result == "OK")
                return true;
            return false;
            
        }

        /// <summary>
        /// Same message format as the overload above, but it uses NotifyWorker's default timeout.
        /// </summary>
        protected bool NotifyAction(string action, params string[] args)
        {
            string result;
            string format = "{0},{1};";
            if (args.Length == 0)
            {
                format = "{0};";
            }

            if (NotifyWorker(string.Format(format, action, string.Join(",", args)), out result) &&
                result == "OK")
                return true;
            return false;
            
        }

        public bool Running()
        {
            return NotifyAction("RUNNING");
        }

        public bool CacheFile(string fileName)
        {
            // Wraps the name in double quotes before it is joined into the comma-separated
            // message.
            return NotifyAction("CACHE_FILE", "\"" + fileName + "\"");
        }

        public bool UnCacheFile(string fileName)
        {
            return NotifyAction("UNCACHE_FILE", "\"" + fileName + "\"");
        }

        public bool Shutdown()
        {
            return NotifyAction("SHUTDOWN");
        }

        public bool RefreshCache()
        {
            return NotifyAction("REFRESH_CACHE");
        }

        public bool Pause()
        {
            return NotifyAction("PAUSE", 40000);
        }

        public bool Resume()
        {
            return NotifyAction("RESUME");
        }
    }

    public class ConsoleLogger : log4net.Appender.IAppender
    {
        public string Name
        {
            get
            {
                return GetType().Name;
            }
            [ExcludeFromCodeCoverage]
            set
            {
                // do nothing
            }
        }

        public void Close()
        {
        }

        public void DoAppend(LoggingEvent loggingEvent)
        {
            string output = string.Format("{0} {1,-5} {2}",
                    loggingEvent.TimeStamp.ToString(GlobalConstants.LogDateFormat),
                    loggingEvent.Level,
                    loggingEvent.MessageObject.ToString());

            // The message is formatted before this check, so events below Info are formatted and
            // then discarded.
            if (loggingEvent.Level < Level.Info)
            {
                return;
            }

            Console.WriteLine(output);
        }

        /// <summary>
        /// Casts the default repository to Hierarchy and adds this appender to its root logger, so
        /// events from every logger reach it.
        /// </summary>
        public void Attach()
        {
            ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.
                AddAppender(this);
        }
    }
}
