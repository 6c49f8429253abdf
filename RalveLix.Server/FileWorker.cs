/*
 * Scans stored camera images for result XML files and passes each new one to a derived worker,
 * remembering for each camera and job pair the newest submitted time so later passes skip older
 * files. FileWorkerConfig holds that list of pairs and creates an entry on the first lookup of a
 * pair. Each DoLoop pass first drops entries whose job folder has vanished, then walks the camera
 * setting files, each camera's job folders, the date-named folders inside them and the subfolders
 * below those, handing over XML files oldest first. Date folders at least two whole days old are
 * remembered for the life of the process so they are not scanned again. The terminate and pause
 * events are polled at every level so a pass can end early.
 */
using RalveLix.Configuration;
using RalveLix.Configuration.ConfigItems;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace RalveLix.Server
{
	/// <summary>
	/// One camera and job name pair with the newest result time recorded for it; instances live in
	/// FileWorkerConfig.LastSubmittedDates.
	/// </summary>
	public class LastSubmitted
	{
		public string CameraName;
		public string JobName;
		/// <summary>
		/// default(DateTime), the minimum value, means nothing has been recorded yet, so every file
		/// newer than the Unix epoch passes the time filter in DoLoop.
		/// </summary>
		public DateTime LastSubmittedDate;
	}
	/// <summary>
	/// Config files for the file watchers.
	/// </summary>
	public class FileWorkerConfig : ConfigBase
	{
		public int MaxAttempts
		{
			get
			{
				return _maxAttempts;
			}
			set
			{
				_maxAttempts = value;
			}
		}

		public int RetryDelaySeconds { get; set; } = 30;
		private int _maxAttempts = 5;
		/// <summary>
		/// Pairs are matched by exact, case-sensitive comparison of both names, so names that
		/// differ only in case get separate entries.
		/// </summary>
		public List<LastSubmitted> LastSubmittedDates = new List<LastSubmitted>();

		/// <summary>
		/// Finds the entry for a pair or appends a new one, so even a read adds a record; because
		/// the lookup always runs before the add, a pair is never stored twice.
		/// </summary>
		private LastSubmitted GetEntry(string CameraName, string JobName)
		{
			var record = LastSubmittedDates.FirstOrDefault(x => x.CameraName == CameraName && x.JobName == JobName);
			if (record == null)
			{
				record = new LastSubmitted { CameraName = CameraName, JobName = JobName, LastSubmittedDate = default(DateTime) };
				LastSubmittedDates.Add(record);
			}
			return record;
		}
		/// <summary>
		/// A pair never seen before reads as the minimum DateTime and is registered as a side
		/// effect; the purge step in DoLoop removes it again once its job folder is gone.
		/// </summary>
		public DateTime GetLastSubmitted(string CameraName, string JobName)
		{
			return GetEntry(CameraName, JobName).LastSubmittedDate;
		}

		/// <summary>
		/// Changes the shared entry in place; this file saves the config only in OnPause and after
		/// a purge.
		/// </summary>
		public void SetLastSubmitted(string CameraName, string JobName, DateTime time)
		{
			var entry = GetEntry(CameraName, JobName);
			entry.LastSubmittedDate = time;
		}
	}
	public abstract class FileWorker : WorkerBase
	{
		/// <summary>
		/// Assigned by the derived worker; DoLoop uses it without a null check, while OnPause
		/// allows null.
		/// </summary>
		protected FileWorkerConfig _config;
		/// <summary>
		/// Starts signalled and is reset at the top of each pass; nothing in this file sets it
		/// again.
		/// </summary>
		protected ManualResetEvent _filesChanged = new ManualResetEvent(true);
		/// <summary>
		/// Files written at or before the Unix epoch are logged as previously failed and are never
		/// handed over.
		/// </summary>
		protected DateTime _epochStart = new DateTime(1970, 1, 1);
		/// <summary>
		/// Starts at the minimum DateTime, so the first file handed over triggers the memory log
		/// and the log flush.
		/// </summary>
		protected DateTime _lastFlush;

		protected int loopIndex;

		/// <summary>
		/// Compared by FullName rather than by reference; the list is never saved, so a restart
		/// scans every date folder again.
		/// </summary>
		protected List<DirectoryInfo> ProcessedThisSession = new List<DirectoryInfo>();

		/// <summary>
		/// Saves the submitted-time list on pause so progress recorded during the pass is kept.
		/// </summary>
		protected override void OnPause()
		{
			base.OnPause();
			_config?.Save();
		}

		/// <summary>
		/// DoLoop ignores the returned result and catches and logs any exception. It never advances
		/// the last-submitted time itself, so only a SetLastSubmitted call made here stops a file
		/// from being offered again on the next pass.
		/// </summary>
		protected abstract DataSubmitResult ProcessResultFile(FileInfo resultFile, CameraConfiguration cam, string jobName);
		protected override void DoLoop()
		{

			_filesChanged.Reset();

			// _idleWait times how long WorkerBase.Process was blocked in WaitAny before this pass.
			Log.Info($"{WorkerName} waited for {_idleWait.ElapsedMilliseconds:n0} ms, now processing folders...");
			var root = new DirectoryInfo(GlobalConstants.CameraSettingsRoot);
			if (root.Exists)
			{
				#region Purge Removed Directories
				// Removals are collected first and applied after the loop, because removing from a
				// List while enumerating it throws.
				var toRemove = new List<LastSubmitted>();
				foreach (var data in _config.LastSubmittedDates)
				{
					// Same DataStorageDir\camera\Images\job layout that the scan below walks.
					var path = new DirectoryInfo(Path.Combine(GlobalConstants.Common.DataStorageDir, data.CameraName, "Images", data.JobName));
					if (!path.Exists)
					{
						Log.Info("Directory [" + path.FullName + "] no longer exists, removing from memory");
						toRemove.Add(data);
						// The date folders below the removed job folder are forgotten.
						ProcessedThisSession.RemoveAll(x => x.Parent.FullName == path.FullName);
					}
				}
				int removeCount = toRemove.Count;
				foreach (var data in toRemove)
				{
					_config.LastSubmittedDates.Remove(data);
				}
				toRemove.Clear();

				// The config is saved only when something was purged.
				if (removeCount > 0)
				{
					Log.Info($"Purged {removeCount} directories from memory");
					_config.Save();
				}
				#endregion


				// GetFiles runs once when the query is built; Count() and the foreach below re-run
				// only the case-insensitive extension filter.
				var cameraFiles = from l1 in root.GetFiles()
								  where GlobalConstants.CameraFileExtensionsUpper.Contains(l1.Extension.ToUpper())
								  select l1;

				Log.InfoFormat("Found {0} camera files", cameraFiles.Count());

				foreach (var srcfile in cameraFiles)
				{
					CameraConfiguration cam = null;

					// .hyb files load as CameraHybridConfiguration and every other matched
					// extension as CameraConfiguration; only CameraName is used below.
					if (srcfile.Extension.ToUpper() == ".hyb".ToUpper())
					{
						bool fileCreated;
						cam = ConfigBase.LoadFromFile<CameraHybridConfiguration>(srcfile.FullName, out fileCreated);
					}
					else
					{
						bool fileCreated;
						cam = ConfigBase.LoadFromFile<CameraConfiguration>(srcfile.FullName, out fileCreated);
					}

					//for each of those, find the folder under $\Cognex\DataStorage\Cameras\CameraName
					var cameraDir = new DirectoryInfo(Path.Combine(GlobalConstants.Common.DataStorageDir, cam.CameraName, "Images"));
					if (cameraDir.Exists)
					{
						foreach (var jobDir in cameraDir.GetDirectories())
						{
							//it could be deleted
							if (!jobDir.Exists)
							{
								Log.Info("Directory " + jobDir.FullName + " no longer exists");
								// A missing job folder ends the job loop for this camera, not just
								// this folder; the same applies at the date, hour and file levels
								// below.
								break;
							}

							Log.InfoFormat("Found job [{0}] for camera [{1}]", jobDir.Name, cam.CameraName);
							//using the date structure to keep the folders or targets from getting too large

							foreach (var datedir in jobDir.GetDirectories())
							{
								if (!datedir.Exists)
								{
									Log.Info("Directory " + datedir.FullName + " no longer exists");
									break;
								}

								// The parsed date drives the skip test and the "processed this
								// session" marking; folder names that fail to parse are logged and
								// skipped on every pass.
								bool validDateDirName = DateTime.TryParse(datedir.Name, out DateTime resultTarget);

								//check for already processed directories and do them only once per session
								if (!ProcessedThisSession.Exists(x => x.FullName == datedir.FullName))
								{
									//since folders cannot contain a date times , we need to see check the dir date longdate string vs the lastupdate field before we parse the date

									if (!validDateDirName)
									{
										Log.Info("Skipping invalid date folder [" + datedir.Name + "]");
									}
									else if (!(validDateDirName && resultTarget.Date >= _config.GetLastSubmitted(cam.CameraName, jobDir.Name).Date))
									{
										// The message shows the folder's LastWriteTime, although
										// the decision was made from the parsed folder name.
										Log.InfoFormat("Skipping date folder [{0}], {1} is older than {2}",
											datedir.Name,
											datedir.LastWriteTime.ToString(GlobalConstants.FileStampFormat),
											_config.GetLastSubmitted(cam.CameraName, jobDir.Name).ToString(GlobalConstants.FileStampFormat));
									}
									else
									{
										Log.InfoFormat("Found date folder [{0}] that needs to be processed", datedir.Name);
										//for each of those, find the folder under $\Cognex\DataStorage\Cameras\CameraName\JobName\[YYYY_MM_DD]\TIMESTAMP\$ ( e.g..  _results, _DV, _thumbnails....
										foreach (var hourlydir in datedir.GetDirectories())
										{

											if (!hourlydir.Exists)
											{
												Log.Info("Directory " + hourlydir.FullName + " no longer exists");
												break;
											}

											// Files ending in .xml in any case, ordered by
											// LastWriteTime ascending so files are handed over in
											// the order they were written.
											var CognexFiles = from l1 in hourlydir.GetFiles()
															  where (l1.Extension.ToUpper() == ".xml".ToUpper())
															  orderby l1.LastWriteTime ascending
															  select l1;
											foreach (var xmlresult in CognexFiles)
											{
												//check to make sure the file has not been deleted
												if (!xmlresult.Exists)
												{
													Log.Info("File " + xmlresult.FullName + " no longer exists");
													break;
												}

												//use to get only the most recent results.
												DateTime camLastSubmittedDate = _config.GetLastSubmitted(cam.CameraName, jobDir.Name);

												//filter out files that are older than the artificial EPOC or artificial 
												//last processed date
												if (xmlresult.LastWriteTime > _epochStart && xmlresult.LastWriteTime > camLastSubmittedDate)
												{
													try
													{
														ProcessResultFile(xmlresult, cam, jobDir.Name);
													}
													catch (Exception ex)
													{
														Log.Error($"Exception processing file [{xmlresult.FullName}]: {ex.Message}", ex);
													}

													// Memory logging, log flushing and log cleanup run
													// at most once a minute, and only after a file has
													// been handed over.
													if ((DateTime.Now - _lastFlush).TotalMinutes > 1)
													{
														var installedMemory = Utils.InstalledMemoryMB;
														var workingset = Utils.WorkingSetMB;
														double percentUsed = ((workingset / installedMemory) * 100);
														Log.Debug($"{WorkerName} memory usage ({workingset:N0}) MiB is {(int)percentUsed}% of system memory ({installedMemory:N0}) MiB");

														Utils.FlushLogs();
														_lastFlush = DateTime.Now;
														Utils.CleanupLogs();
													}

													// A terminate or pause leaves only this file loop;
													// each enclosing loop polls again so control unwinds
													// to the end of DoLoop.
													if (_terminate.WaitOne(1))
													{
														break;
													}

													if (_pause.WaitOne(1))
													{
														break;
													}
												}
												else if (xmlresult.LastWriteTime <= _epochStart)
												{
													Log.InfoFormat("Skipping previously failed file [{0}]..", xmlresult.Name);
												}
												else
												{
													Log.InfoFormat("Skipping file [{0}], it is older than {1}", xmlresult.Name, camLastSubmittedDate);
												}

												// The delay applies after every file, whether handed
												// over or skipped.
												Thread.Sleep(GlobalConstants.Common.DelayBetweenImageDeletesMilliseconds);
											}//foreach

										}//foreach

										// TimeSpan.Days counts whole days: at 10:00 a folder named
										// for two days earlier is 58 hours old (Days = 2) and is
										// marked, while one named for yesterday is 34 hours old
										// (Days = 1) and is scanned again on the next pass.
										if ((DateTime.Now - resultTarget).Days > 1)
										{
											//never process this folder again.
											Log.Info($"Marking data folder [{datedir.Name}] as processed this session");
											ProcessedThisSession.Add(datedir);
										}
									}
								}

								if (_terminate.WaitOne(1))
								{
									break;
								}

								if (_pause.WaitOne(1))
								{
									break;
								}
							}
							if (_terminate.WaitOne(1))
							{
								break;
							}

							if (_pause.WaitOne(1))
							{
								break;
							}
						}
					}
					else
					{
						Log.WarnFormat("Image folder does not exist for camera [{0}]", cam.CameraName);
					}
					if (_terminate.WaitOne(1))
					{
						break;
					}

					if (_pause.WaitOne(1))
					{
						break;
					}

				}//for
			}
			else
			{
				Log.InfoFormat("CameraSettingsRoot [{0}] does not exist!", GlobalConstants.CameraSettingsRoot);
			}

			// loopIndex is at least 1 here, so with a debugger attached the worker terminates
			// after its first pass.
			loopIndex++;
			if (Debugger.IsAttached && loopIndex > 0)
			{
				Log.InfoFormat("Exiting after loop {0}, debugger is active...", loopIndex);
				_terminate.Set();
			}
		}//funct

	}//class 
}//ns
