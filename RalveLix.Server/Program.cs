/*
 * Runs the server either as a Windows service or, when started interactively, as a console
 * process, and it can also install or uninstall that service. Both modes call MonitorRalveLix,
 * which starts a pipe server and a 10 s timer. Each tick pings every desired instance over its
 * pipe and tracks it in a small state machine. An instance that vanished without announcing a
 * clean shutdown is relaunched with the token of the interactive user's process. StartServices
 * launches each enabled worker from the lazily built Workers list, and StopServices asks them all
 * to shut down in parallel, killing any that fail.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Configuration.Install;
using System.ServiceProcess;
using System.IO;
using System.Diagnostics;
using System.Timers;
using System.Text.RegularExpressions;
using RalveLix;

namespace RalveLix.Server
{
    public static class Program
    {
        #region logging
        static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Process Start/Close handling
        /// <summary>
        /// Signature of a Win32 console control handler; returning false passes the event on to the
        /// next handler in the chain.
        /// </summary>
        delegate Boolean ConsoleEventDelegate(int eventType);

        /// <summary>
        /// Kept in a static field so the delegate handed to native code stays reachable and is not
        /// collected while it is registered.
        /// </summary>
        static private ConsoleEventDelegate handler;

        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "SetConsoleCtrlHandler", SetLastError = true)]
        private static extern bool SetConsoleCtrlHandler(ConsoleEventDelegate callback, bool add);

        #endregion

        #region RalveLix Monitoring
        /// <summary>
        /// Access masks passed to OpenProcess and OpenProcessToken when capturing the token that is
        /// later used to relaunch instances.
        /// </summary>
        const int MAXIMUM_ALLOWED = 0x02000000;
        const int TOKEN_DUPLICATE = 0x0002;

        static ServicePipeServer _pipe = null;
        static System.Timers.Timer _monitorTimer = null;

        /// <summary>
        /// Per-instance life cycle. An instance is NotStarted until it is first seen running, and
        /// Running while it is up. It becomes Closing once it announces a clean shutdown while
        /// still running, and Closed after it disappears.
        /// </summary>
        enum InstanceState { NotStarted, Running, Closing, Closed };
        /// <summary>
        /// Indexed by instance number, with the same size as ServicePipeServer.CleanShutdown. The
        /// monitoring loop starts at 1, so it never visits slot 0.
        /// </summary>
        static InstanceState[] _instanceState = new InstanceState[7];
        /// <summary>
        /// User that owns the first process found with the instance name; it is used only in log
        /// messages.
        /// </summary>
        static String _ralveLixUser = null;
        /// <summary>
        /// Token of the inspection process in the active session, used to relaunch it as that user.
        /// It is closed when it is replaced and in StopMonitorRalveLix.
        /// </summary>
        static IntPtr _hPTokenEI = IntPtr.Zero;

        /// <summary>
        /// Starts the clean-shutdown pipe server first and the timer second. The first check runs
        /// one interval (10000 ms) after this call.
        /// </summary>
        public static void MonitorRalveLix()
        {
            //Start a pipe server for announcing a clean shutdown
            _pipe = new ServicePipeServer();
            _pipe.Start();

            _monitorTimer = new System.Timers.Timer();
            _monitorTimer.Interval = 10000;

            _monitorTimer.Elapsed += _monitorTimer_Elapsed;
            _monitorTimer.Start();    
        }

        /// <summary>
        /// The null checks let this run even when MonitorRalveLix was never called, as happens in
        /// Main's final cleanup.
        /// </summary>
        public static void StopMonitorRalveLix()
        {
            if (_pipe != null) _pipe.Stop();

            if (_monitorTimer != null) _monitorTimer.Stop();
            // Cleared so a check still running does not start the timer again.
            _monitorTimer = null;

            WorkerBase.CloseHandle(_hPTokenEI);
            _hPTokenEI = IntPtr.Zero;
        }

        private static void _monitorTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is paused for the whole check and restarted at the end. A check can sleep
            // 15 s for the delay, 60 s after a restart, and 5 s per killed process, and a
            // System.Timers.Timer would otherwise fire again on another thread mid-check. It is
            // not restarted once StopMonitorRalveLix has cleared it.
            _monitorTimer?.Stop();

            try
            {
                // With the start-with-Windows setting off, no instance is checked. The timer still
                // keeps ticking, so the setting is read again on every interval.
                if (!GlobalConstants.StartWithWindowsEnabled)
                {
                    Log.Info("Start with Windows not selected, not monitoring for RalveLix shutdown...");
                    _monitorTimer?.Start();
                    return;
                }

                Log.Info("Checking for running RalveLix instances...");

                for (int instance = 1; instance <= GlobalConstants.Common.DesiredInstances; instance++)
                {
                    String response;
                    // An instance counts as running when it answers a VERSION request on its pipe
                    // within 500 ms; the text of the reply is not used.
                    bool instanceRunning = PipeClient.SendRequest(instance, "VERSION;", 500, out response);

                    Log.Info(String.Format("instanceRunning {0}",instanceRunning));

                    // A running instance that has announced a clean shutdown moves to Closing, so
                    // its later disappearance is not treated as a crash.
                    if (instanceRunning && _pipe.CleanShutdown[instance] && _instanceState[instance] != InstanceState.Closing && _instanceState[instance] != InstanceState.Closed)
                    {
                        _instanceState[instance] = InstanceState.Closing;
                         
                    }

                    // A vanished instance that was Running or Closing becomes Closed. A NotStarted
                    // instance keeps that state, so an instance never seen running is never
                    // relaunched.
                    if (!instanceRunning)
                    {
                        //if we were running, we're now closed by user
                        if (_instanceState[instance] == InstanceState.Closing || _instanceState[instance] == InstanceState.Running)
                        {
                            _instanceState[instance] = InstanceState.Closed;
                        }
                    }

                    // An instance seen running for the first time, or again after being Closed,
                    // gets its user and token captured and returns to Running. Its clean-shutdown
                    // flag is also cleared, so a later crash leads to a restart again.
                    if (instanceRunning)
                    {
                        //we're running again...
                        if (_instanceState[instance] == InstanceState.Closed || _instanceState[instance] == InstanceState.NotStarted)
                        {
                            //we have processes and the user !

                            var eis = Process.GetProcessesByName("RalveLix").ToList();

                            if (eis.Count > 0)
                            {
                                _ralveLixUser = WorkerBase.GetProcessUserName(eis[0]);
                            }

                            //GET SESSION TOKEN
                            UInt32 dwSessionId = WorkerBase.GetActiveSessionId();
                            // The token is taken from the process with this name in the active
                            // console session, which is not necessarily the instance that answered
                            // the ping.
                            UInt32 pid = WorkerBase.GetProcessId("RalveLix", dwSessionId);
                            IntPtr hProcess = WorkerBase.OpenProcess(MAXIMUM_ALLOWED, false, pid);

                            // The previous token is closed before the new one is opened, so at
                            // most one token handle is held at any time.
                            WorkerBase.CloseHandle(_hPTokenEI);
                            _hPTokenEI = IntPtr.Zero;
                            WorkerBase.OpenProcessToken(hProcess, TOKEN_DUPLICATE, ref _hPTokenEI);
                            WorkerBase.CloseHandle(hProcess);

                            Log.Info(
                                String.Format("RalveLix instance {0} started again by user {1}, will monitor", instance, _ralveLixUser)
                                );

                            WorkerBase.FlushLogs();

                            _instanceState[instance] = InstanceState.Running;
                            _pipe.CleanShutdown[instance] = false;
                        }
                    }

                    if (!instanceRunning && _instanceState[instance] == InstanceState.NotStarted)
                    {
                        Log.Info(
                            String.Format("RalveLix instance {0} not started by user yet, will not start", instance)
                            );
                    }

                    // This is the restart case: the instance is gone, it was seen running before,
                    // and it did not report a clean shutdown. For example, instance 2 answers on
                    // one tick and becomes Running. On the next tick it does not answer, so it
                    // becomes Closed above, and because its flag is still false it is relaunched
                    // here.
                    if (!instanceRunning && _instanceState[instance] != InstanceState.NotStarted && !_pipe.CleanShutdown[instance])
                    {
                        //are there any processes left ?
                        var leftoverProcesses = Process.GetProcessesByName("RalveLix").ToList();

                        // Kills every remaining process with the instance name, whichever instance
                        // it belongs to, and waits 5 s after each kill.
                        while (leftoverProcesses.Count > 0)
                        {
                            Log.Warn(String.Format("Killing orphaned processes for [{0}], ({1}) remain...", leftoverProcesses[0].ProcessName, leftoverProcesses.Count));

                            leftoverProcesses[0].Kill();
                            leftoverProcesses.RemoveAt(0);

                            Thread.Sleep(5000);
                        }

                        //kill EVT's too
                        leftoverProcesses = Process.GetProcessesByName("aikserver_x64").ToList();

                        // The same kill loop is then run for a second process name.
                        while (leftoverProcesses.Count > 0)
                        {
                            Log.Warn(String.Format("Killing orphaned processes for [{0}], ({1}) remain...", leftoverProcesses[0].ProcessName, leftoverProcesses.Count));

                            leftoverProcesses[0].Kill();
                            leftoverProcesses.RemoveAt(0);

                            Thread.Sleep(5000);
                        }

                        var startInfo = new ProcessStartInfo();
                        startInfo.WorkingDirectory = GlobalConstants.ExePath;
                        startInfo.FileName = Path.Combine(GlobalConstants.ExePath, "RalveLix.exe");
                        // The relaunched executable is told to read its settings from the registry
                        // for this instance number, for example --instance=2.
                        startInfo.Arguments = "--source=Registry --instance=" + instance;
                        startInfo.UseShellExecute = false;

                        //calculate time for waiting to start RalveLix again
                        //first check for an override (registry value)
                        Int32 delay = 15; //default seconds

                        Microsoft.Win32.RegistryKey root;

                        // An AutoRestartDelay value under this key, given in seconds, overrides
                        // the 15 s default, and -1 stands for the value being absent. A stored 30
                        // makes the sleep below 30000 ms. A value that is not an Int32 makes the
                        // cast throw, which ends this check in the outer catch.
                        root = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Cognex\RalveLix", false);

                        if (root != null)
                        {
                            Int32 customDelay = (Int32)root.GetValue("AutoRestartDelay", -1);

                            if (customDelay != -1)
                            {
                                delay = customDelay;
                            }

                            root.Close();
                        }

                        Log.Info(String.Format("Delaying {0} seconds before starting RalveLix", delay));

                        WorkerBase.FlushLogs();

                        //delay start a little...
                        Thread.Sleep(delay * 1000);

                        // Interactively, the process starts as the current user. As a service, it
                        // is created as the user whose token was captured, with the quoted
                        // executable path followed by the arguments as its command line.
                        if (System.Environment.UserInteractive)
                        {
                            //DEBUG
                            var p = new Process();
                            p.StartInfo = startInfo;

                            p.Start();

                        }
                        else
                        {
                            String fullCmd = "\"" + startInfo.FileName + "\" " + startInfo.Arguments;

                            WorkerBase.ProcessInformation processInfo = new WorkerBase.ProcessInformation();

                            // Both success and failure break out of the instance loop, so the
                            // remaining instances wait for the next tick. After a success, the
                            // check also sleeps 60 s so the new process has time to come up.
                            if (WorkerBase.CreateProcessAsUser(_hPTokenEI, fullCmd, out processInfo))
                            {
                                Log.Info(
                                    String.Format("RalveLix processes started, delaying 60 seconds before checking again..."));

                                WorkerBase.FlushLogs();

                                //Delay one minute just to give RalveLix chance to start
                                Thread.Sleep(60000);

                                break;
                            }
                            else
                            {
                                Log.Info(
                                    String.Format("RalveLix processes NOT started..."));

                                WorkerBase.FlushLogs();

                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception checking RalveLix status: " + ex.Message,ex);

                WorkerBase.FlushLogs();
            }

            // Restarts the timer unless StopMonitorRalveLix has cleared it in the meantime, so the
            // next check starts one full interval after this one ends.
            _monitorTimer?.Start();
        }
        #endregion

        #region Worker handling
        /// <summary>
        /// Matches worker executable file names; group 1 of a match is taken as the worker name.
        /// </summary>
        internal static Regex workerProcessRegex = new Regex(RalveLix.GlobalConstants.ServerWorkerFormat);

        internal static List<WorkerPipeClient> _workers = null;

        /// <summary>
        /// Scan the workers directory for known process names, and enumerates a list of WorkerPipeClient objects for bookkeeping
        /// </summary>
        internal static List<WorkerPipeClient> Workers
        {
            // The first access scans ExePath for .exe files that match workerProcessRegex. Later
            // accesses return the same list, so executables added afterwards are not picked up.
            get
            {
                if (_workers == null)
                {
                    _workers = new List<WorkerPipeClient>();

                    DirectoryInfo dir = new DirectoryInfo(RalveLix.GlobalConstants.ExePath);
                    var files = dir.GetFiles().Where(x => x.Extension == ".exe").ToArray();

                    foreach (FileInfo file in files)
                    {
                        var match = workerProcessRegex.Match(file.Name);

                        if (match.Success)
                        {
                            String workerName = match.Groups[1].Value;

                            _workers.Add(new WorkerPipeClient(workerName));
                        }
                    }
                }

                return _workers;
            }
        }

        /// <summary>
        /// Returns the number of workers launched. A worker is skipped when its marker file or its
        /// executable is missing, and a launch that throws is logged and not counted.
        /// </summary>
        internal static int StartServices()
        {
            int workersStarted = 0;

            Log.Info("Starting services...");

            foreach (WorkerPipeClient wpc in Workers)
            {
                // The marker file name is the exe name with .exe replaced by .enabled, looked up
                // in CameraSettingsRoot; for example, X.exe needs X.enabled.
                if (!File.Exists(Path.Combine(RalveLix.GlobalConstants.CameraSettingsRoot, wpc.ExeName.Replace(".exe", ".enabled"))))
                {
                    Log.Info(String.Format("Worker [{0}] not enabled, not starting", wpc.WorkerName));
                    continue;
                }

                if (File.Exists(Path.Combine(RalveLix.GlobalConstants.ExePath, wpc.ExeName)))
                {
                    try
                    {
                        //quick-and-dirty check if we killed any orphaned processes from previous consumer
                        var processes = Process.GetProcessesByName(wpc.ProcessName).ToList();

                        // Any processes already running under the worker's process name are killed
                        // first, 5 s apart, before the new one is started.
                        while (processes.Count > 0)
                        {
                            Log.Warn(String.Format("Killing orphaned processes for [{0}], ({1}) remain...",wpc.WorkerName, processes.Count));

                            processes[0].Kill();
                            processes.RemoveAt(0);

                            Thread.Sleep(5000);
                        }

                        var startInfo = new ProcessStartInfo()
                        {
                            WorkingDirectory = RalveLix.GlobalConstants.ExePath,
                            FileName = wpc.ExeName,
                        };
                        
                        // The started process is stored on the client so that StopServices can
                        // check it or kill it.
                        wpc.Process = Process.Start(startInfo);
                        workersStarted++;

                        Log.InfoFormat("Worker [{0}] started", wpc.WorkerName);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Exception starting service", ex);
                        WorkerBase.FlushLogs();
                    }
                }
                else
                {
                    Log.DebugFormat("Worker [{0}] executable not found", wpc.ExeName);
                    WorkerBase.FlushLogs();
                }
            }

            return workersStarted;
        }

        /// <summary>
        /// Handles all workers concurrently and returns when every one is done. If a process this
        /// server started has already exited, it is just forgotten. Every other worker, including
        /// ones not started here, is asked to shut down, and if that fails, a process this server
        /// started is killed. Process is cleared in every case.
        /// </summary>
        internal static void StopServices()
        {
            Log.Info("Stopping Services...");

            Parallel.ForEach(Workers, wpc =>
            {
                if (wpc.Process != null)
                {
                    if (wpc.Process.HasExited)
                    {
                        Log.Info(String.Format("Service [{0}] we started has already stopped", wpc.WorkerName));
                        wpc.Process = null;
                        return;
                    }
                }

                if (!wpc.Shutdown())
                {
                    Log.Error(String.Format("Service [{0}] failed to stop, killing...", wpc.WorkerName));

                    if (wpc.Process != null)
                    {
                        try
                        {
                            wpc.Process.Kill();
                        }
                        catch (Exception ex)
                        {
                            Log.Error(String.Format("Failed to kill service [{0}]", wpc.WorkerName), ex);
                        }
                    }
                }
                else
                {
                    Log.Info(String.Format("Service [{0}] stopped", wpc.WorkerName));
                }

                wpc.Process = null;

            });
        }
        #endregion

        /// <summary>
        /// Event type 2 is CTRL_CLOSE_EVENT, which is raised when the console window closes.
        /// Workers are stopped and the configuration saved, and returning false then lets the
        /// default handling end the process.
        /// </summary>
        private static bool ConsoleEventCallback(int eventType)
        {
            if (eventType == 2)
            {
                Log.Info("Application closing...");

                StopServices();
                WorkerBase.FlushLogs();
                
                WorkerBase.Config.Save();
            }
            return false;
        }

        /// <summary>
        /// HandleProcessCorruptedStateExceptions lets the AccessViolationException handler below
        /// catch such exceptions, which the runtime otherwise does not deliver to managed catch
        /// blocks.
        /// </summary>
        [MTAThread]
        [HandleProcessCorruptedStateExceptions]
        public static void Main(string[] args)
        {
            try
            {
                //register console closing handler
                handler = new ConsoleEventDelegate(ConsoleEventCallback);
                SetConsoleCtrlHandler(handler, true);

                if (Environment.UserInteractive)
                {
                    var exeName = Assembly.GetExecutingAssembly().Location;

                    // The arguments are concatenated, so a case matches only when --install or
                    // --uninstall is the entire argument list; anything else runs console mode.
                    switch (string.Concat(args))
                    {
                        case "--install":
                            try
                            {
                                Log.Info("Installing service...");
                                WorkerBase.FlushLogs();

                                // An InvalidOperationException from the install is swallowed, and
                                // Main then returns.
                                ManagedInstallerClass.InstallHelper(new string[] { exeName });
                            }
                            catch (InvalidOperationException ioe)
                            {
                                //handle like already existing gracefully
                            }
                            return;

                        case "--uninstall":
                            Log.Info("Uninstalling service...");
                            WorkerBase.FlushLogs();

                            ManagedInstallerClass.InstallHelper(new string[] { "/u", exeName });
                            return;

                        default:
                            {
                                try
                                {
                                    log4net.Config.XmlConfigurator.Configure();

                                    WorkerBase.SetLogFileName(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Cognex\RalveLix\ServerLogs\Service.txt"));

                                    var cl = new ConsoleLogger();

                                    cl.Attach();

                                    Log.Info("Running as stand-alone service...");

                                    WorkerBase.FlushLogs();

                                    // Returns from Main without reaching the cleanup calls at its
                                    // end.
                                    if (WorkerBase.Config == null) return; //config failed, fatal error public error already

                                    //Start the Watcher
                                    FileWatcherThread fwt = new FileWatcherThread();

                                    Program.MonitorRalveLix();

                                    Program.StartServices();

                                    fwt.Start(WorkerBase.Config.FileWatchDirectoryPath);

                                    // Blocks until a line is entered on the console. The watcher
                                    // thread is a background thread and ends together with the
                                    // process.
                                    Console.ReadLine();
                               
                                }
                                catch (Exception ex)
                                {
                                    Log.Error("Error while starting service.", ex);
                                    WorkerBase.FlushLogs();
                                }
                            }
                            break;
                    }
                }
                else
                {
                    Log.Info("Running as windows service...");

                    WorkerBase.FlushLogs();
                    // Blocks until the service stops; the work itself is driven by OnStart and
                    // OnStop in WindowsService.
                    ServiceBase.Run(new WindowsService());
                }
            }
            
            catch (AccessViolationException e)
            {
                Log.Fatal(string.Format("Access violation occurred in application: {0}", e.Message), e);
            }
            
            catch (Exception ex)
            {
                Log.Error($"Exception occurred: {ex.Message}", ex);
            }
            
            // Reached when console mode ends, when ServiceBase.Run returns, or after a caught
            // exception. The returns inside the switch skip it.
            StopMonitorRalveLix();
            StopServices();

            WorkerBase.FlushLogs();
        }
    }
}
