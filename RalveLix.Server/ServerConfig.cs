using System.IO;
using System.Runtime.CompilerServices;
using RalveLix.Configuration;
using RalveLix.Configuration.ConfigItems;
using System;
using System.Security.AccessControl;

namespace RalveLix.Server
{
	public class ServerConfig : ConfigBase
	{
		/// <summary>
		/// The overview image sits in the camera settings root; its extension is the lower-cased
		/// Jpeg format name.
		/// </summary>
		public string OverviewImageFilePath => Path.Combine(GlobalConstants.CameraSettingsRoot, $"Overview.{SaveImageFormat.Jpeg.ToString().ToLower()}");

		#region Config setting + default value

		private int? _numberOfJobResultsToCache;
		/// <summary>
		/// number of results per camera to store in Server64 session memory.  
		/// the UX can aks for thumbnails for this many results
		/// the jog images dialogs only ask for the most recent 3 job results (the ones visiable on the screen).
		/// </summary>
		public int NumberOfJobResultsToCache
		{
			// A null backing field means the setting was never set, so the default of 30 applies
			// and an explicit value always wins.
			get { return _numberOfJobResultsToCache ?? /*default value*/30; }
			set { _numberOfJobResultsToCache = value; }
		}

		private bool? _cacheImageWithJobResult;
		/// <summary>
		/// Cache the full resolution image inside the JobResult objects.  
		/// wotk: this is needed to save AI training images and we dont have the MQTT channel to get important full resolution images.
		/// AI-Studio will never care about this setting, it nevers calls save jobs in memory.  Perfect for server side AI and performance.
		/// </summary>
		public bool CacheImageWithJobResult
		{
			// Unset means false, so full-resolution images are not kept in job results unless the
			// setting is turned on.
			get { return _cacheImageWithJobResult ?? /*default value*/false; }
			set { _cacheImageWithJobResult = value; }
		}
		/// <summary>
		/// used by hte automation SDK when launching jobs that use nCats instead of a camera image
		/// </summary>
		private bool? _cacheHMIImageWithJobResult;

		public bool CacheHMIImageWithJobResult
		{
			get { return _cacheHMIImageWithJobResult ?? /*default value*/false; }
			set { _cacheHMIImageWithJobResult = value; }
		}
		#endregion

		/// <summary>
		/// File workers watch the shared data storage directory, not the camera settings root.
		/// </summary>
		public string FileWatchDirectoryPath => GlobalConstants.Common.DataStorageDir;

	}//class
}//ns
