/*
 * Provides the run loop, control events and shared Windows helpers for the server's worker
 * processes. StartupAndRun configures logging, starts a WorkerPipeServer for the worker and then
 * blocks in Process, which waits on the terminate, pause and resume events and calls the derived
 * DoLoop after each wake-up that is not a terminate or a pause. Pause, Resume and Shutdown set
 * those events while Process runs on another thread, and Pause blocks until the loop acknowledges
 * it through _pauseAck. The static members lazily load the shared ServerConfig and wrap Win32
 * session, token and process-creation calls used to find a logged-on user's session and start a
 * program in it.
 */
using RalveLix.Configuration;
using RalveLix.Configuration.ConfigItems;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Threading;

namespace RalveLix.Server
{
	public class WorkerBase
	{
		public enum WorkerState
		{
			NotStarted,
			Running,
			Paused,
			Stopped
		}
		/// <summary>
		/// Written by Process, OnPause and OnResume on the loop thread and read by Running without
		/// synchronization.
		/// </summary>
		public WorkerState State = WorkerState.NotStarted;
		#region ACTIONS
		public const string ResultOK = "OK";
		public const string ResultNG = "NG";

		public const string ActionRunning = "RUNNING";
		/// <summary>
		/// The constants listed here are compile-time values, so the list holds their values even
		/// though some are declared below this field.
		/// </summary>
		public static List<string> ActionList = new List<string> { ActionRunning, ActionShutdown, ActionCacheFile, ActionUnCacheFile, ActionRefreshCache, ActionPause, ActionResume };
		public const string ActionShutdown = "SHUTDOWN";
		public const string ActionCacheFile = "CACHE_FILE";
		public const string ActionUnCacheFile = "UNCACHE_FILE";
		public const string ActionRefreshCache = "REFRESH_CACHE";

		public const string ActionPause = "PAUSE";
		public const string ActionResume = "RESUME";
		/// <summary>
		/// Derived workers override this; it prefixes every Format message and names the log file
		/// in StartupAndRun.
		/// </summary>
		public virtual string WorkerName { get; } = "Base";


		#endregion ACTIONS

		#region Enums and structs

		#region CreateProcessAsUser
		private const uint CREATE_NEW_CONSOLE = 0x00000010;
		private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;
		/// <summary>
		/// Sequential Unicode layout so it marshals like the native startup structure; cb must hold
		/// its size before the call, as set in CreateProcessAsUser.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct STARTUPINFO
		{
			public Int32 cb;
			public string lpReserved;
			public string lpDesktop;
			public string lpTitle;
			public Int32 dwX;
			public Int32 dwY;
			public Int32 dwXSize;
			public Int32 dwYSize;
			public Int32 dwXCountChars;
			public Int32 dwYCountChars;
			public Int32 dwFillAttribute;
			public Int32 dwFlags;
			public Int16 wShowWindow;
			public Int16 cbReserved2;
			public IntPtr lpReserved2;
			public IntPtr hStdInput;
			public IntPtr hStdOutput;
			public IntPtr hStdError;
		}
		[StructLayout(LayoutKind.Sequential)]
		public struct ProcessInformation
		{
			public IntPtr process;
			public IntPtr thread;
			public Int32 processId;
			public Int32 threadId;
		}
		enum SECURITY_IMPERSONATION_LEVEL
		{
			SecurityAnonymous,
			SecurityIdentification,
			SecurityImpersonation,
			SecurityDelegation
		}
		[StructLayout(LayoutKind.Sequential)]
		private struct SECURITY_ATTRIBUTES
		{
			public int Length;
			public IntPtr lpSecurityDescriptor;
			public bool bInheritHandle;
		}
		enum TOKEN_TYPE
		{
			TokenPrimary = 1,
			TokenImpersonation
		}
		#endregion CreateProcessAsUser
		#region GetSessionId
		/// <summary>
		/// A zero handle makes the WTS calls act on the local server.
		/// </summary>
		internal static IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;
		[DllImport("wtsapi32.dll")]
		private static extern bool WTSEnumerateSessions(IntPtr hServer, [MarshalAs(UnmanagedType.U4)] Int32 Reserved, [MarshalAs(UnmanagedType.U4)] Int32 Version, ref IntPtr ppSessionInfo, [MarshalAs(UnmanagedType.U4)] ref Int32 pCount);
		[DllImport("Wtsapi32.dll", SetLastError = true)]
		private static extern bool WTSQueryUserToken(UInt32 SessionId, out IntPtr phToken);
		[DllImport("wtsapi32.dll")]
		private static extern void WTSFreeMemory(IntPtr pMemory);
		/// <summary>
		/// Read out of the unmanaged array returned by WTSEnumerateSessions by GetSessions, which
		/// steps through it by Marshal.SizeOf of this struct.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct WTS_SESSION_INFO
		{
			public UInt32 SessionID;

			[MarshalAs(UnmanagedType.LPStr)]
			public String pWinStationName;

			public WTS_CONNECTSTATE_CLASS State;
		}

		private enum WTS_CONNECTSTATE_CLASS
		{
			WTSActive,
			WTSConnected,
			WTSConnectQuery,
			WTSShadow,
			WTSDisconnected,
			WTSIdle,
			WTSListen,
			WTSReset,
			WTSDown,
			WTSInit
		}
		[DllImport("kernel32.dll")]
		public static extern IntPtr OpenProcess(UInt32 dwDesiredAccess, [MarshalAs(UnmanagedType.Bool)] Boolean bInheritHandle, UInt32 dwProcessId);
		[DllImport("advapi32", SetLastError = true), SuppressUnmanagedCodeSecurity]
		public static extern bool OpenProcessToken(IntPtr ProcessHandle, int DesiredAccess, ref IntPtr TokenHandle);
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool CloseHandle(IntPtr hSnapshot);

		public const Int32 TOKEN_DUPLICATE = 0x0002;
		public const UInt32 MAXIMUM_ALLOWED = 0x02000000; 
		[DllImport("kernel32.dll")]
		static extern UInt32 WTSGetActiveConsoleSessionId();

		[DllImport("Wtsapi32.dll")]
		static extern bool WTSQuerySessionInformationW(IntPtr hServer, UInt32 SessionId, int WTSInfoClass, out IntPtr ppBuffer, out IntPtr pBytesReturned);

		internal static int WTS_UserName = 5;

		#endregion GetSessionId

		public const int IDLE_PRIORITY_CLASS = 0x40;
		public const int NORMAL_PRIORITY_CLASS = 0x20;
		public const int HIGH_PRIORITY_CLASS = 0x80;
		public const int REALTIME_PRIORITY_CLASS = 0x100;

		[DllImport("userenv.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		static extern bool CreateEnvironmentBlock(out IntPtr lpEnvironment, IntPtr hToken, bool bInherit);

		[DllImport("userenv.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		static extern bool DestroyEnvironmentBlock(IntPtr lpEnvironment);

		[DllImport("advapi32.dll", EntryPoint = "CreateProcessAsUser", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern bool
		CreateProcessAsUser(IntPtr hToken, string lpApplicationName, string lpCommandLine, IntPtr lpProcessAttributes, IntPtr lpThreadAttributes, bool bInheritHandle, uint dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo, out ProcessInformation lpProcessInformation);

		[DllImport("advapi32.dll", EntryPoint = "DuplicateTokenEx")]
		static extern bool DuplicateTokenEx(IntPtr ExistingTokenHandle, uint dwDesiredAccess, ref SECURITY_ATTRIBUTES lpThreadAttributes,
			Int32 TokenType, Int32 ImpersonationLevel, ref IntPtr DuplicateTokenHandle);

		/// <summary>
		/// Loaded on first access and cached in the static _config. If the settings folder is
		/// missing it returns null without caching, so each later access checks again; an
		/// interactive run first waits five seconds so the message can be read. Loading with
		/// createIfMissing and then saving writes a default server.cfg. The check and the load are
		/// not locked, so concurrent first accesses may each load the file.
		/// </summary>
		public static ServerConfig Config
		{
			get
			{

				if (_config == null)
				{
					//can not load a config prior to being logged in.
					string camsettingsRootDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Cognex\\RalveLix", "CameraSettings");
					if (!Directory.Exists(camsettingsRootDir))
					{
						//get out of dodge.
						Log.ErrorFormat($"CameraSettings folder does not exist!  Exiting...");

						FlushLogs();
						if (Environment.UserInteractive)
						{
							//delay show the message(s)
							Thread.Sleep(5000);
						}
						return null;
					}

					bool fileCreated;
					_config = ConfigBase.LoadFromFile<ServerConfig>(Path.Combine(camsettingsRootDir, "server.cfg"), out fileCreated, createIfMissing: true);
					_config.Save(); // will write a default file if it doesnt exist
				}
				return _config;
			}
		}
		#endregion Enums and structs

		/// <summary>
		/// All four are manual-reset events; Process and the control methods set and reset them
		/// explicitly.
		/// </summary>
		protected ManualResetEvent _terminate = new ManualResetEvent(false);
		protected ManualResetEvent _pause = new ManualResetEvent(false);
		protected ManualResetEvent _resume = new ManualResetEvent(false);
		/// <summary>
		/// Signalled by the loop once it has entered the paused state; Pause waits on it.
		/// </summary>
		protected ManualResetEvent _pauseAck = new ManualResetEvent(false);
		protected readonly static ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private static ServerConfig _config = null;
		/// <summary>
		/// One per process, started by StartupAndRun and stopped when Process returns or throws.
		/// </summary>
		protected static WorkerPipeServer _pipeServer = null;
		protected Stopwatch _idleWait = new Stopwatch();

		/// <summary>
		/// Runs on the calling thread until terminate is signalled. Each pass blocks in WaitAny,
		/// then checks the events in priority order: terminate, then resume, then pause. Only when
		/// none applies does it call DoLoop, whose exceptions are logged and do not stop the loop.
		/// </summary>
		public void Process(string[] args)
		{
			State = WorkerState.Running;
			BeforeLoop(args);

			for (; ; )
			{
				_idleWait.Stop();
				_idleWait.Reset();
				_idleWait.Start();
				// The returned index is ignored; the WaitOne(0) checks below decide what happened.
				WaitHandle.WaitAny(GetWaitHandles());
				_idleWait.Stop();
				// Terminate takes priority over everything; the events are disposed here, so
				// Pause, Resume and Shutdown must not be called after Process returns.
				if (_terminate.WaitOne(0))
				{
					_terminate.Dispose();
					_pause.Dispose();
					_resume.Dispose();
					_pauseAck.Dispose();
					CleanupOnExit();
					State = WorkerState.Stopped;
					Log.Debug(Format("process shutting down"));
					FlushLogs();
					return;
				}

				// Checked before pause so that a resume clears the pause within the same wake-up.
				if (_resume.WaitOne(0))
				{
					_resume.Reset();
					_pause.Reset();
					OnResume();
				}

				//issues with auto reset pulse events so we use manual events and reset them here
				if (_pause.WaitOne(0))
				{
					// OnPause runs only once per pause; later passes see the acknowledgement
					// already set.
					if (!_pauseAck.WaitOne(0))
					{
						OnPause();
					}
					_pauseAck.Set(); // this Set() unblocks the caller waiting in Pause().
					// While paused, _pause stays set, so WaitAny returns at once and the loop
					// polls here, waiting up to one second for a resume each time.
					_resume.WaitOne(1000);
					continue;
				}

				try
				{
					//we are the primary class loop , derived workers 
					//the do the work in DoLoop
					DoLoop();
					continue;
				}
				catch (Exception ex)
				{
					Log.Error(Format("exception caught: {0}", ex.Message), ex);
					continue;
				}
			}
		}

		protected virtual void CleanupOnExit()
		{
		}
		/// <summary>
		/// The base version stops the worker, so a derived worker must override it without calling
		/// base or Process will exit after its first wait.
		/// </summary>
		protected virtual void BeforeLoop(string[] args)
		{
			Log.Error("nothing to do in base class, exiting...");
			_terminate.Set();
		}

		protected virtual void DoLoop()
		{
		}

		protected virtual void OnPause()
		{
			State = WorkerState.Paused;
			Log.Info(Format("pausing..."));
		}
		protected virtual void OnResume()
		{
			State = WorkerState.Running;
			Log.Info(Format("resuming..."));
		}

		//Derived workers can add more wait handles, any pause/resume/kill events
		//will be added here in the right order.
		protected virtual WaitHandle[] GetWaitHandles()
		{
			// The order matters only for WaitAny's index, which Process ignores; overrides should
			// keep these three so control commands still wake the loop.
			return new WaitHandle[] { _terminate, _pause, _resume };
		}

		public virtual void CacheFile(string path)
		{
			//implemented by dervied classes
			Log.Debug(Format($"received CacheFile notification"));
		}
		public virtual void UnCacheFile(string path)
		{
			//implemented by dervied classes
			Log.Debug(Format($"received UnCacheFile notification"));
		}
		/// <summary>
		/// ensures this instance of the worker is still running
		/// </summary>
		public bool Running
		{
			get { return State == WorkerState.Running; }
		}

		/// <summary>
		/// handles the terminate command from NamedPipeServerclient 
		/// </summary>
		public void Shutdown()
		{
			Log.Debug(Format("received shutdown request"));
			FlushLogs();

			_terminate.Set();
		}

		/// <summary>
		/// handles the pause command from NamedPipeServerclient 
		/// won't kill the worker sends ACK back
		/// </summary>
		public void Pause()
		{
			// The acknowledgement is cleared first so one left from an earlier pause is not
			// mistaken for this one. The call then blocks with no timeout; if DoLoop is running,
			// it waits until DoLoop returns.
			_pauseAck.Reset();
			Log.Debug(Format("received pause request"));
			FlushLogs();

			_pause.Set();
			_pauseAck.WaitOne();
			Log.Debug(Format("pause acknowledged"));
			FlushLogs();
		}
		/// <summary>
		/// resume the worker after a pause request.
		/// </summary>
		public void Resume()
		{
			// Pause and acknowledgement are cleared before resume is set; Process then resets
			// resume and calls OnResume.
			_pause.Reset();
			_pauseAck.Reset();
			_resume.Set();
			Log.Debug(Format("received resume request"));
			FlushLogs();
		}

		/// <summary>
		/// Force a cache flush (discard all prior results)
		/// </summary>
		public virtual void RefreshCache()
		{
			Log.Debug(Format("refresh cache requested"));
		}
		public string Format(string format, params object[] args)
		{
			// The inner string.Format runs even with no args, so a message containing unescaped
			// braces throws FormatException.
			return string.Format("Worker [{0}] {1}", WorkerName, string.Format(format, args));
		}
		/// <summary>
		/// Only FileAppenders nested in a BufferingForwardingAppender on the root logger are
		/// redirected, and only the first one in each; ActivateOptions makes the new file name take
		/// effect.
		/// </summary>
		public static void SetLogFileName(string fileName)
		{
			foreach (var appender in ((Hierarchy)LogManager.GetRepository()).Root.Appenders)
			{
				var bufferAppender = appender as BufferingForwardingAppender;
				if (bufferAppender != null)
				{
					foreach (var subAppender in bufferAppender.Appenders)
					{
						var fileAppender = subAppender as FileAppender;
						if (fileAppender != null)
						{
							fileAppender.File = fileName;
							fileAppender.ActivateOptions();
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the user of the process's session, not the token owner of the process, or null
		/// when proc is null or the query fails.
		/// </summary>
		public static string GetProcessUserName(Process proc)
		{
			if (proc != null)
			{
				IntPtr pUser, pBytesReturned;
				if (WTSQuerySessionInformationW(WTS_CURRENT_SERVER_HANDLE, (uint)proc.SessionId, WTS_UserName,
					out pUser, out pBytesReturned))
				{
					var userName = Marshal.PtrToStringUni(pUser);
					WTSFreeMemory(pUser);
					return userName;
				}
			}
			Log.Error("Cannot get username for process [" + proc?.ProcessName + "]");
			return null;
		}
		/// <summary>
		/// Prefers the console session when it is active and has a user token; otherwise returns
		/// the last active session with a token, and falls back to the console session id when none
		/// qualifies or enumeration fails. For example, with console session 1 disconnected and
		/// remote session 3 active, it returns 3.
		/// </summary>
		public static uint GetActiveSessionId()
		{
			uint activeConsoleSessionId = WTSGetActiveConsoleSessionId();
			uint? sessionId = null;

			IntPtr list = IntPtr.Zero;
			int count = 0;

			if (WTSEnumerateSessions(WTS_CURRENT_SERVER_HANDLE, 0, 1, ref list, ref count))
			{
				try
				{
					foreach(var session in GetSessions(list, count))
					{
						if(session.State != WTS_CONNECTSTATE_CLASS.WTSActive )
						{
							continue;
						}

						if (WTSQueryUserToken(session.SessionID, out IntPtr userToken))
						{
							// The token only proves a user is logged on in that session, so it is
							// closed at once.
							CloseHandle(userToken);

							if (session.SessionID == activeConsoleSessionId)
							{
								//primary session is active
								return activeConsoleSessionId;
							}

							sessionId = session.SessionID;
						}
					}
				}
				finally
				{
					// The unmanaged list is freed only after GetSessions has copied every entry
					// out of it.
					WTSFreeMemory(list);
				}
			}
			else
			{
				Log.Warn($"WTSEnumerateSessions failed, using WTSGetActiveConsoleSessionId sessionId {activeConsoleSessionId}");
			}
			return sessionId ?? activeConsoleSessionId;
		}

		/// <summary>
		/// Copies count structs out of unmanaged memory into a managed array, advancing the pointer
		/// by one struct size each step.
		/// </summary>
		private static WTS_SESSION_INFO[] GetSessions(IntPtr pSessions, Int32 count)
		{
			int dataSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
			WTS_SESSION_INFO[] sessions = new WTS_SESSION_INFO[count];

			IntPtr memPtr = pSessions;
			for (int i = 0; i < count; i++)
			{
				sessions[i] = (WTS_SESSION_INFO)Marshal.PtrToStructure(memPtr, typeof(WTS_SESSION_INFO));
				memPtr += dataSize;
			}
			return sessions;
		}

		/// <summary>
		/// Returns the id of the last matching process in that session, or 0 when none matches.
		/// </summary>
		public static uint GetProcessId(string processName, uint sessionId)
		{
			var procs = System.Diagnostics.Process.GetProcessesByName(processName);
			uint id = 0;
			foreach (var proc in procs)
			{
				if (proc.SessionId == sessionId)
				{
					id = (uint)proc.Id;
				}
			}
			return id;
		}

		/// <summary>
		/// Duplicates the given token as a primary token, builds that user's environment block and
		/// starts the program on the interactive desktop with a new console, normal priority and
		/// GlobalConstants.ExePath as working directory. applicationName is passed as the command
		/// line with no separate application name, so a path containing spaces must be quoted. The
		/// process and thread handles in procInfo are left for the caller to close, while the
		/// duplicated token and the environment block are released on each path that creates them.
		/// </summary>
		public static bool CreateProcessAsUser(IntPtr hToken, string applicationName, out ProcessInformation procInfo)
		{
			procInfo = new ProcessInformation();
			try
			{
				var hDupToken = IntPtr.Zero;
				var sa = new SECURITY_ATTRIBUTES();
				sa.Length = Marshal.SizeOf(sa);
				if (!DuplicateTokenEx(hToken, MAXIMUM_ALLOWED, ref sa, (Int32)SECURITY_IMPERSONATION_LEVEL.SecurityIdentification,
					(Int32)TOKEN_TYPE.TokenPrimary, ref hDupToken))
				{
					var err = Marshal.GetLastWin32Error();
					Log.Error(string.Format("Cannot duplicate token [{0}], error = {1}", hToken, err));
					return false;
				}

				var lpEnvironment = IntPtr.Zero;
				if (!CreateEnvironmentBlock(out lpEnvironment, hDupToken, false))
				{
					var err = Marshal.GetLastWin32Error();
					Log.Error(string.Format("Cannot load environment, error = {0}", err));
					CloseHandle(hDupToken);
					return false;
				}

				var si = new STARTUPINFO();
				si.cb = Marshal.SizeOf(si);
				// The interactive window station and default desktop, so a window can appear for
				// the session's user.
				si.lpDesktop = @"winsta0\default";
				var dwCreationFlags = (CREATE_UNICODE_ENVIRONMENT | CREATE_NEW_CONSOLE | (uint)NORMAL_PRIORITY_CLASS);
				if (!CreateProcessAsUser(hDupToken, null, applicationName, IntPtr.Zero, IntPtr.Zero, false, dwCreationFlags,
					lpEnvironment, GlobalConstants.ExePath, ref si, out procInfo))
				{
					var err = Marshal.GetLastWin32Error();
					Log.Error(string.Format("Cannot create process as user [{0}], error = {1}", hDupToken, err));
					DestroyEnvironmentBlock(lpEnvironment);
					CloseHandle(hDupToken);
					return false;
				}

				Log.Info(string.Format($"CreateProcessAsUser Suceeded, Process ID [{procInfo.processId}]"));
				FlushLogs();

				DestroyEnvironmentBlock(lpEnvironment);
				CloseHandle(hDupToken);

				return true;
			}
			catch (Exception ex)
			{
				Log.Error($"Exception during CreateProcessAsUser ", ex);
				FlushLogs();
				return false;
			}
		}
		/// <summary>
		/// Pushes out events held by buffering appenders; returns false if any flush throws.
		/// </summary>
		public static bool FlushLogs()
		{
			try
			{
				foreach (var appender in ((Hierarchy)LogManager.GetRepository()).GetAppenders())
				{
					var flushableAppender = appender as BufferingAppenderSkeleton;
					if (flushableAppender != null)
					{
						flushableAppender.Flush();
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				Log.Error($"Unable to flush all logs", ex);
			}
			return false;
		}
		/// <summary>
		/// Logging is configured before anything is logged, and the pipe server starts before
		/// Process so control commands can arrive while the loop runs. On an exception the pipe
		/// server is stopped, and an interactive run waits twenty seconds so the error can be read.
		/// </summary>
		protected static void StartupAndRun(WorkerBase worker, string[] args)
		{
			if (worker == null)
			{
				throw new ArgumentNullException("worker");
			}

			try
			{
				// Initialize log4net.
				log4net.Config.XmlConfigurator.Configure();
				SetLogFileName(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Cognex\\RalveLix", $@"ServerLogs\{worker.WorkerName}.txt"));

				var logConsole = new ConsoleLogger();
				logConsole.Attach();
				Log.Info(worker.Format("started"));

				_pipeServer = new WorkerPipeServer(worker);
				_pipeServer.Start();

				FlushLogs();

				worker.Process(args);
			}
			catch (Exception ex)
			{
				Log.Error(worker.Format("exception caught: {0}", ex.Message), ex);
				_pipeServer?.Stop();
				FlushLogs();
				//if we are being executed directly, we need to give the user a chance to read the error messages.
				if (Environment.UserInteractive)
				{
					//delay show the message(s)
					Thread.Sleep(20000);
				}
				return;
			}

			_pipeServer.Stop();
			FlushLogs();
		}
	}
}
