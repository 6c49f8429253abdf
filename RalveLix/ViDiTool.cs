/*
 * Wraps a deep-learning runtime as a VisionPro-style tool that runs every stream of a loaded
 * workspace over up to eight input images and turns the resulting views into red, green,
 * blue-locate and blue-read result collections. A single runtime control is created lazily and
 * shared by all tool instances, together with a static pool of worker threads (one per compute
 * device) that process queued work items. Workspaces are loaded from a stream under a unique name,
 * optionally reloaded to bind HDM tools to the first selected GPU, and removed on reload or
 * disposal. InternalRun sends each stream to the workers through EnqueueAndProcessWorkItem, waits
 * for the sample, and fills the result collections with change events held back until all streams
 * are done. Creating the control, loading a workspace and removing a workspace all take the shared
 * static lock.
 */
using Cognex.VisionPro;
using Cognex.VisionPro.Implementation;
using Cognex.VisionPro.ToolGroup;
using RalveLix.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ViDi2.Local;
using System.IO;
using ViDi2;
using System.Reflection;
using System.Runtime.Serialization;
using RalveLix.Security;
#pragma warning disable CS0067
namespace RalveLix
{
  /// <summary>
  /// Tool that owns one loaded workspace, eight input image slots, the selected compute device
  /// indexes and four result collections; the runtime control, the worker pool and the workspace
  /// name map are static and shared by every instance.
  /// </summary>
  [Serializable]
  [System.ComponentModel.Editor(typeof(ViDiToolEdit), typeof(System.Windows.Forms.Control))]
  public class ViDiTool : EiToolBase, System.IDisposable
     {
        /// <summary>
        /// Logger keyed on the declaring type, shared by static and instance members.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        private const long Sf0 = 0x20;
        /// <summary>
        /// Change flags passed to OnChanged; each is a distinct bit, so several can be OR-ed into
        /// one notification.
        /// </summary>
        public const long SfInputImage = 0x20;
        public const long SfWorkspace = 0x40;
        public const long SfBlueToolResults = 0x80;
        public const long SfBlueReadToolResults = 0x100;
        public const long SfRedToolResults = 0x200;
        public const long SfGreenToolResults = 0x400;
        public const long SfShowGraphics = 0x800;
        /// <summary>
        /// The next free bit after SfShowGraphics.
        /// </summary>
        protected const long SfNextSf = 0x1000;
        /// <summary>
        /// The single runtime control shared by all tools; it is null until the ViDiControl getter
        /// builds it and again after Uninitialize.
        /// </summary>
        private static ViDi2.IControl m_vidi = null;
        /// <summary>
        /// The workspace this tool instance loaded; it is set by LoadWorkspaceFromStream and
        /// cleared by RemoveWorkspace.
        /// </summary>
        public ViDi2.IWorkspace Workspace { get; private set; }

        /// <summary>
        /// Result collections are not serialized; they are rebuilt on every InternalRun.
        /// </summary>
        [NonSerialized]
        private ViDiResultCollection<ViDiBlueResult> blueToolResults_ = new ViDiResultCollection<ViDiBlueResult>();
        /// <summary>
        /// Each attribute pairs a property path template with Index0KeysPath and Index1CountPath,
        /// which name the collection keys for the @ slot and the match count for the &amp; slot, so
        /// one declaration describes an output for every blue tool result and every match.
        /// </summary>
        [ToolPropertyInfo(
          DisplayName = "@[&].X",
          Path = "BlueToolResults.Item[@].Matches.Item[&].Pose.TranslationX",
          ScriptPath = "BlueToolResults[@].Matches[&].Pose.TranslationX",
          Direction = ToolPropertyDirection.Output,
          ValueType = typeof(double),
          Usage = PropertyUsage.X,
          Index0KeysPath = "BlueToolResults.Keys",
          Index1CountPath = "BlueToolResults.Item[@].Matches.Count")]
    [ToolPropertyInfo(
          DisplayName = "@[&].Y",
          Path = "BlueToolResults.Item[@].Matches.Item[&].Pose.TranslationY",
          ScriptPath = "BlueToolResults[@].Matches[&].Pose.TranslationY",
          Direction = ToolPropertyDirection.Output,
          ValueType = typeof(double),
          Usage = PropertyUsage.Y,
          Index0KeysPath = "BlueToolResults.Keys",
          Index1CountPath = "BlueToolResults.Item[@].Matches.Count")]
    [ToolPropertyInfo(
          DisplayName = "@[&].Rotation",
          Path = "BlueToolResults.Item[@].Matches.Item[&].Pose.Rotation",
          ScriptPath = "BlueToolResults[@].Matches[&].Pose.Rotation",
          Direction = ToolPropertyDirection.Output,
          ValueType = typeof(double),
          Usage = PropertyUsage.Angle,
          Index0KeysPath = "BlueToolResults.Keys",
          Index1CountPath = "BlueToolResults.Item[@].Matches.Count")]
    [ToolPropertyInfo(
          DisplayName = "@[&].Score",
          Path = "BlueToolResults.Item[@].Matches.Item[&].Score",
          ScriptPath = "BlueToolResults[@].Matches[&].Score",
          Direction = ToolPropertyDirection.Output,
          ValueType = typeof(double),
          Usage = PropertyUsage.Other,
          Index0KeysPath = "BlueToolResults.Keys",
          Index1CountPath = "BlueToolResults.Item[@].Matches.Count")]
    [ToolPropertyInfo(
          DisplayName = "@[&].Scale",
          Path = "BlueToolResults.Item[@].Matches.Item[&].Scale",
          ScriptPath = "BlueToolResults[@].Matches[&].Scale",
          Direction = ToolPropertyDirection.Output,
          ValueType = typeof(double),
          Usage = PropertyUsage.Other,
          Index0KeysPath = "BlueToolResults.Keys",
          Index1CountPath = "BlueToolResults.Item[@].Matches.Count")]
    [ToolPropertyInfo(
          DisplayName = "@[&].Shear",
          Path = "BlueToolResults.Item[@].Matches.Item[&].Shear",
          ScriptPath = "BlueToolResults[@].Matches[&].Shear",
          Direction = ToolPropertyDirection.Output,
          ValueType = typeof(double),
          Usage = PropertyUsage.Other,
          Index0KeysPath = "BlueToolResults.Keys",
          Index1CountPath = "BlueToolResults.Item[@].Matches.Count")]
    [ToolPropertyInfo(
          DisplayName = "@[&].Orientation",
          Path = "BlueToolResults.Item[@].Matches.Item[&].Orientation",
          ScriptPath = "BlueToolResults[@].Matches[&].Orientation",
          Direction = ToolPropertyDirection.Output,
          ValueType = typeof(double),
          Usage = PropertyUsage.Other,
          Index0KeysPath = "BlueToolResults.Keys",
          Index1CountPath = "BlueToolResults.Item[@].Matches.Count")]
    [ToolPropertyInfo(
          DisplayName = "@[&].AspectRatio",
          Path = "BlueToolResults.Item[@].Matches.Item[&].AspectRatio",
          ScriptPath = "BlueToolResults[@].Matches[&].AspectRatio",
          Direction = ToolPropertyDirection.Output,
          ValueType = typeof(double),
          Usage = PropertyUsage.Other,
          Index0KeysPath = "BlueToolResults.Keys",
          Index1CountPath = "BlueToolResults.Item[@].Matches.Count")]
    [ToolPropertyInfo(
          DisplayName = "@.Matches",
          Path = "BlueToolResults.Item[@].Matches",
          ScriptPath = "BlueToolResults[@].Matches",
          Direction = ToolPropertyDirection.Output,
          ValueType = typeof(List<ViDiBlueMatch>),
          Usage = PropertyUsage.ComplexType,
          Index0KeysPath = "BlueToolResults.Keys")]
        public ViDiResultCollection<ViDiBlueResult> BlueToolResults
        {
            // Returns the live collection; InternalRun clears and refills this same instance, so
            // references held elsewhere see the new contents.
            get { return blueToolResults_; }
        }

        [NonSerialized]
        private ViDiResultCollection<ViDiBlueReadResult> blueReadToolResults_ = new ViDiResultCollection<ViDiBlueReadResult>();
    /// <summary>
    /// Same outputs as the blue locate results, except that FoundText replaces the geometric
    /// measures.
    /// </summary>
    [ToolPropertyInfo(
          DisplayName = "@[&].X",
          Path = "BlueReadToolResults.Item[@].Matches.Item[&].Pose.TranslationX",
          ScriptPath = "BlueReadToolResults[@].Matches[&].Pose.TranslationX",
          Direction = ToolPropertyDirection.Output,
          ValueType = typeof(double),
          Usage = PropertyUsage.X,
          Index0KeysPath = "BlueReadToolResults.Keys",
          Index1CountPath = "BlueReadToolResults.Item[@].Matches.Count")]
    [ToolPropertyInfo(
          DisplayName = "@[&].Y",
          Path = "BlueReadToolResults.Item[@].Matches.Item[&].Pose.TranslationY",
          ScriptPath = "BlueReadToolResults[@].Matches[&].Pose.TranslationY",
          Direction = ToolPropertyDirection.Output,
          ValueType = typeof(double),
          Usage = PropertyUsage.Y,
          Index0KeysPath = "BlueReadToolResults.Keys",
          Index1CountPath = "BlueReadToolResults.Item[@].Matches.Count")]
    [ToolPropertyInfo(
          DisplayName = "@[&].Rotation",
          Path = "BlueReadToolResults.Item[@].Matches.Item[&].Pose.Rotation",
          ScriptPath = "BlueReadToolResults[@].Matches[&].Pose.Rotation",
          Direction = ToolPropertyDirection.Output,
          ValueType = typeof(double),
          Usage = PropertyUsage.Angle,
          Index0KeysPath = "BlueReadToolResults.Keys",
          Index1CountPath = "BlueReadToolResults.Item[@].Matches.Count")]
    [ToolPropertyInfo(
          DisplayName = "@[&].FoundText",
          Path = "BlueReadToolResults.Item[@].Matches.Item[&].FoundText",
          ScriptPath = "BlueReadToolResults[@].Matches[&].FoundText",
          Direction = ToolPropertyDirection.Output,
          ValueType = typeof(string),
          Usage = PropertyUsage.Other,
          Index0KeysPath = "BlueReadToolResults.Keys",
          Index1CountPath = "BlueReadToolResults.Item[@].Matches.Count")]
    [ToolPropertyInfo(
          DisplayName = "@.Matches",
          Path = "BlueReadToolResults.Item[@].Matches",
          ScriptPath = "BlueReadToolResults[@].Matches",
          Direction = ToolPropertyDirection.Output,
          ValueType = typeof(List<ViDiBlueReadMatch>),
          Usage = PropertyUsage.ComplexType,
          Index0KeysPath = "BlueReadToolResults.Keys")]
        public ViDiResultCollection<ViDiBlueReadResult> BlueReadToolResults
        {
            get { return blueReadToolResults_; }
        }

        [NonSerialized]
        private ViDiResultCollection<ViDiRedResult> redToolResults_ = new ViDiResultCollection<ViDiRedResult>();
    /// <summary>
    /// Red outputs are indexed over Regions, except ScoreMap, whose &amp; slot counts ScoreMaps
    /// instead.
    /// </summary>
    [ToolPropertyInfo(
          DisplayName = "@[&].X",
          Path = "RedToolResults.Item[@].Regions.Item[&].Center.X",
          ScriptPath = "RedToolResults[@].Regions[&].Center.X",
          Direction = ToolPropertyDirection.Output,
          ValueType = typeof(double),
          Usage = PropertyUsage.X,
          Index0KeysPath = "RedToolResults.Keys",
          Index1CountPath = "RedToolResults.Item[@].Regions.Count")]
    [ToolPropertyInfo(
          DisplayName = "@[&].Y",
          Path = "RedToolResults.Item[@].Regions.Item[&].Center.Y",
          ScriptPath = "RedToolResults[@].Regions[&].Center.Y",
          Direction = ToolPropertyDirection.Output,
          ValueType = typeof(double),
          Usage = PropertyUsage.Y,
          Index0KeysPath = "RedToolResults.Keys",
          Index1CountPath = "RedToolResults.Item[@].Regions.Count")]
    [ToolPropertyInfo(
          DisplayName = "@[&].Region",
          Path = "RedToolResults.Item[@].Regions.Item[&].Outer",
          ScriptPath = "RedToolResults[@].Regions[&].Outer",
          Direction = ToolPropertyDirection.Output,
          ValueType = typeof(CogPolygon),
          Usage = PropertyUsage.Region,
          Index0KeysPath = "RedToolResults.Keys",
          Index1CountPath = "RedToolResults.Item[@].Regions.Count")]
    [ToolPropertyInfo(
          DisplayName = "@.Regions",
          Path = "RedToolResults.Item[@].Regions",
          ScriptPath = "RedToolResults[@].Regions",
          Direction = ToolPropertyDirection.Output,
          ValueType = typeof(List<ViDiRegion>),
          Usage = PropertyUsage.ComplexType,
          Index0KeysPath = "RedToolResults.Keys")]
    [ToolPropertyInfo(
          DisplayName = "@[&].ScoreMap",
          Path = "RedToolResults.Item[@].ScoreMaps.Item[&].Data",
          ScriptPath = "RedToolResults[@].ScoreMaps[&].Data",
          Direction = ToolPropertyDirection.Output,
          ValueType = typeof(CogImage16Grey),
          Usage = PropertyUsage.Image,
          Index0KeysPath = "RedToolResults.Keys",
          Index1CountPath = "RedToolResults.Item[@].ScoreMaps.Count")]
        public ViDiResultCollection<ViDiRedResult> RedToolResults
        {
            get { return redToolResults_; }
        }

        [NonSerialized]
        private ViDiResultCollection<ViDiGreenResult> greenToolResults_ = new ViDiResultCollection<ViDiGreenResult>();
    /// <summary>
    /// Green results expose only the name of the best tag, one per result key, with no second
    /// index.
    /// </summary>
    [ToolPropertyInfo(
          DisplayName = "@.BestTag",
          Path = "GreenToolResults.Item[@].BestTag.Name",
          ScriptPath = "GreenToolResults[@].BestTag.Name",
          Direction = ToolPropertyDirection.Output,
          ValueType = typeof(string),
          Usage = PropertyUsage.Other,
          Index0KeysPath = "GreenToolResults.Keys")]
        public ViDiResultCollection<ViDiGreenResult> GreenToolResults
        {
            get { return greenToolResults_; }
        }

        /// <summary>
        /// Serializable description of a compute device, compared by Index and Name so that a saved
        /// selection can be matched against the devices the runtime reports at run time.
        /// </summary>
        [Serializable]
        public class ComputeDevice
        {
            public ComputeDevice(int index, string name)
            {
                Index = index;
                Name = name;
            }

            /// <summary>
            /// Copies Index and Name from a runtime device and keeps a reference to it; that
            /// reference is not serialized.
            /// </summary>
            public ComputeDevice(IComputeDevice device)
            {
                Index = device.Index;
                Name = device.Name;
                _vidiDevice = device;
            }

            public int Index { get; private set; }
            public string Name { get; private set; }

            [NonSerialized()]
            private readonly IComputeDevice _vidiDevice;

            /// <summary>
            /// Equal when Index and Name both match, whether the other object is another
            /// ComputeDevice or a runtime IComputeDevice; any other type, and null, give false.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is ComputeDevice isc)
                {
                    return isc.Index == Index && isc.Name == Name;
                }

                else if (obj is IComputeDevice dev)
                {
                    return dev.Index == Index && dev.Name == Name;
                }

                return false;
            }

            /// <summary>
            /// Hashes the same pair that Equals compares, so two descriptions that are equal land
            /// in the same hash bucket.
            /// </summary>
            public override int GetHashCode()
            {
                return (Index, Name).GetHashCode();
            }

            /// <summary>
            /// Same comparison as the IComputeDevice branch of Equals, without the type test.
            /// </summary>
            public bool Matches(IComputeDevice device)
            {
                return device.Index == Index && device.Name == Name;
            }

            /// <summary>
            /// Example: Index 1 and Name "GPU" give "1: GPU".
            /// </summary>
            public override string ToString()
            {
                return $"{Index}: {Name}";
            }
        }

        /// <summary>
        /// Number of image slots in use, from 1 to 8.
        /// </summary>
        public int ImageCount
        {
            get
            {
                return _imageCount;
            }
            set
            {
                // Values outside 1..8 are ignored silently and the count stays as it was.
                if (value >= 1 && value <= 8)
                {
                    if (value != _imageCount)
                    {

                        // if we're changing the number of images, blow away any bindings on the unused images
                        for (int i = value + 1; i <= 8; i++)
                        {
                            // Example: lowering the count to 3 removes the bindings named
                            // InputImage4 to InputImage8 and nulls slots 3 to 7. The loop starts
                            // at value + 1, which is always at least 2, so the first slot, bound
                            // as "InputImage", is never touched.
                            this.DataBindings.Remove($"InputImage{i}");
                            m_inputImages[i - 1] = null;
                        }
                    }
                    // Assigned even when no slots were cleared, so the value is the same either
                    // way.
                    _imageCount = value;
                }


            }
        }

    /// <summary>
    /// The first slot, and the only required input; InternalRun stops with -1 if it is null.
    /// </summary>
    [ToolPropertyInfo(DisplayName = "InputImage",
      Path = "InputImage",
      Direction = ToolPropertyDirection.Input, Required = true,
      ValueType = typeof(ICogImage),
      Usage = PropertyUsage.Image,
      SupportedImageTypes = VisionProToolProperties.ImageTypes.MonoOrColorImages)]
    public ICogImage InputImage
    {
      get
      {
        return m_inputImages[0];
      }
      set
      {
        // The assignment and the change notification happen when the slot is empty or holds an
        // image that does not Equal the new one. Setting the same image again raises nothing, but
        // setting null into an empty slot still raises OnChanged.
        if (m_inputImages[0] == null || !m_inputImages[0].Equals(value))
        {
          m_inputImages[0] = value;
          OnChanged(SfInputImage | 0x1);
        }
      }
    }

    /// <summary>
    /// Optional slots 2 to 8 follow the same pattern as the first slot, each backed by its own
    /// index in m_inputImages.
    /// </summary>
    [ToolPropertyInfo(DisplayName = "InputImage2",
      Path = "InputImage2",
      Direction = ToolPropertyDirection.Input, Required = false,
      ValueType = typeof(ICogImage),
      Usage = PropertyUsage.Image,
      SupportedImageTypes = VisionProToolProperties.ImageTypes.MonoOrColorImages)]
    public ICogImage InputImage2
    {
      get
      {
        return m_inputImages[1];
      }
      set
      {
        if (m_inputImages[1] == null || !m_inputImages[1].Equals(value))
        {
          m_inputImages[1] = value;
          OnChanged(SfInputImage | 0x1);
        }
      }
    }

    [ToolPropertyInfo(DisplayName = "InputImage3",
      Path = "InputImage3",
      Direction = ToolPropertyDirection.Input, Required = false,
      ValueType = typeof(ICogImage),
      Usage = PropertyUsage.Image,
      SupportedImageTypes = VisionProToolProperties.ImageTypes.MonoOrColorImages)]
    public ICogImage InputImage3
    {
      get
      {
        return m_inputImages[2];
      }
      set
      {
        if (m_inputImages[2] == null || !m_inputImages[2].Equals(value))
        {
          m_inputImages[2] = value;
          OnChanged(SfInputImage | 0x1);
        }
      }
    }

    [ToolPropertyInfo(DisplayName = "InputImage4",
      Path = "InputImage4",
      Direction = ToolPropertyDirection.Input, Required = false,
      ValueType = typeof(ICogImage),
      Usage = PropertyUsage.Image,
      SupportedImageTypes = VisionProToolProperties.ImageTypes.MonoOrColorImages)]
    public ICogImage InputImage4
    {
      get
      {
        return m_inputImages[3];
      }
      set
      {
        if (m_inputImages[3] == null || !m_inputImages[3].Equals(value))
        {
          m_inputImages[3] = value;
          OnChanged(SfInputImage | 0x1);
        }
      }
    }

    [ToolPropertyInfo(DisplayName = "InputImage5",
      Path = "InputImage5",
      Direction = ToolPropertyDirection.Input, Required = false,
      ValueType = typeof(ICogImage),
      Usage = PropertyUsage.Image,
      SupportedImageTypes = VisionProToolProperties.ImageTypes.MonoOrColorImages)]
    public ICogImage InputImage5
    {
      get
      {
        return m_inputImages[4];
      }
      set
      {
        if (m_inputImages[4] == null || !m_inputImages[4].Equals(value))
        {
          m_inputImages[4] = value;
          OnChanged(SfInputImage | 0x1);
        }
      }
    }

    [ToolPropertyInfo(DisplayName = "InputImage6",
      Path = "InputImage6",
      Direction = ToolPropertyDirection.Input, Required = false,
      ValueType = typeof(ICogImage),
      Usage = PropertyUsage.Image,
      SupportedImageTypes = VisionProToolProperties.ImageTypes.MonoOrColorImages)]
    public ICogImage InputImage6
    {
      get
      {
        return m_inputImages[5];
      }
      set
      {
        if (m_inputImages[5] == null || !m_inputImages[5].Equals(value))
        {
          m_inputImages[5] = value;
          OnChanged(SfInputImage | 0x1);
        }
      }
    }

    [ToolPropertyInfo(DisplayName = "InputImage7",
      Path = "InputImage7",
      Direction = ToolPropertyDirection.Input, Required = false,
      ValueType = typeof(ICogImage),
      Usage = PropertyUsage.Image,
      SupportedImageTypes = VisionProToolProperties.ImageTypes.MonoOrColorImages)]
    public ICogImage InputImage7
    {
      get
      {
        return m_inputImages[6];
      }
      set
      {
        if (m_inputImages[6] == null || !m_inputImages[6].Equals(value))
        {
          m_inputImages[6] = value;
          OnChanged(SfInputImage | 0x1);
        }
      }
    }

    [ToolPropertyInfo(DisplayName = "InputImage8",
      Path = "InputImage8",
      Direction = ToolPropertyDirection.Input, Required = false,
      ValueType = typeof(ICogImage),
      Usage = PropertyUsage.Image,
      SupportedImageTypes = VisionProToolProperties.ImageTypes.MonoOrColorImages)]
    public ICogImage InputImage8
    {
      get
      {
        return m_inputImages[7];
      }
      set
      {
        if (m_inputImages[7] == null || !m_inputImages[7].Equals(value))
        {
          m_inputImages[7] = value;
          OnChanged(SfInputImage | 0x1);
        }
      }
    }

        /// <summary>
        /// Returns true if the ViDi license check succeeds.
        /// </summary>
        [JsonIgnore]
        public static bool IsLicensed
        {
            // Runs the license check on every access, and logs the error name on each failure.
            get
            {
                DateTime expiration;
                int daysRemaining;
                Licensing.LicenseErrors error = Licensing.CheckLicense2(Licensing.CogProductCodes.ViDi, out expiration, out daysRemaining);
                if (error != Licensing.LicenseErrors.None)
                {
                    Log.Error($"ViDi license check error: {Enum.GetName(typeof(Licensing.LicenseErrors), error)}");
                }
                return error == Licensing.LicenseErrors.None;
            }
        }

    /// <summary>
    /// Starts at 1, matching the single required input.
    /// </summary>
    private int _imageCount = 1;

    /// <summary>
    /// Always holds exactly eight entries, one per InputImage property, so indexes 0..7 are valid;
    /// null marks an unused slot.
    /// </summary>
    [Cognex.VisionPro.CogSerializationOptions(Cognex.VisionPro.CogSerializationOptionsConstants.InputImages)]
    private List<ICogImage> m_inputImages = new List<ICogImage>
    {
      null, null, null, null, null, null, null, null
    };

    // list of compute device indexes selected to run this Tool
    protected List<int> _selectedComputeDevices = new List<int>();
    /// <summary>
    /// Paths in the form "stream/tool" of HDM tools found by CheckWorkspaceForHDMToolPaths; for
    /// example stream "Default" with tool "Analyze" gives "Default/Analyze".
    /// </summary>
    public List<string> HDMToolPaths { get; set; } = new List<string>();
    /// <summary>
    /// Display switches read by InternalCreateLastRunRecord when it picks which result graphics to
    /// draw; each setter raises SfShowGraphics only when the value changes.
    /// </summary>
    private bool _showRedGraphics = true;
    private bool _showGreenGraphics = true;
    private bool _showBlueLocateGraphics = true;
    private bool _showBlueReadGraphics = true;
    private bool _showCornerText = true;

        /// <summary>
        /// Builds the shared control on first use. It picks a runtime constructor by reflection and
        /// sets the optimized GPU memory in bytes: the MB setting is cast to ulong before
        /// multiplying, so 4096 becomes 4,294,967,296 without int overflow. It then sets
        /// max_process_count, stabilizes devices when the runtime offers that method, logs the
        /// runtime's startup messages and starts the workers.
        /// </summary>
        public static ViDi2.IControl ViDiControl
        {
            get
            {
                // Fast path with no lock once the control exists.
                if (m_vidi != null) return m_vidi;
                CogStopwatch csw = new CogStopwatch();
                csw.Reset();
                csw.Start();

                bool lockObtained = false;
                // Waits only 50 ms for the lock. A thread that does not get it takes the else
                // branch and waits for the thread that holds the lock to publish m_vidi.
                System.Threading.Monitor.TryEnter(_vidiControlLock, 50, ref lockObtained);
                try
                {
                    if (lockObtained)
                    {
                        // Another thread may have built the control while this one waited for
                        // the lock.
                        if (m_vidi != null) return m_vidi;

                        // The constructor is found by signature rather than called directly, so
                        // the same code works with runtime assemblies that offer the
                        // four-parameter or the five-parameter form.
                        var candidateConstructor4arg = default(ConstructorInfo);
                        var candidateConstructor5arg = default(ConstructorInfo);

                        // The loop stops at the first constructor that matches either shape. Both
                        // shapes check the same first four parameter types, and the five-parameter
                        // form leaves its fifth type unchecked.
                        foreach (ConstructorInfo ci in typeof(ViDi2.Runtime.Local.Control).GetConstructors())
                        {
                            var parameters = ci.GetParameters();

                            if (parameters != null)
                            {
                                if (parameters.Length == 5 && parameters[0].ParameterType == typeof(ViDi2.Runtime.Local.LibraryAccess) && parameters[1].ParameterType == typeof(GpuMode) &&
                                    parameters[2].ParameterType == typeof(List<int>) && parameters[3].ParameterType == typeof(bool))
                                {
                                    candidateConstructor5arg = ci;
                                    break;
                                }

                                else if (parameters.Length == 4 && parameters[0].ParameterType == typeof(ViDi2.Runtime.Local.LibraryAccess) && parameters[1].ParameterType == typeof(GpuMode) &&
                                        parameters[2].ParameterType == typeof(List<int>) && parameters[3].ParameterType == typeof(bool))
                                {
                                    candidateConstructor4arg = ci;
                                    break;
                                }
                            }
                        }

                        if (candidateConstructor5arg != null)
                        {
                            // The fifth argument is the "Legacy" member of CudaLoadMode, found by
                            // name in the runtime assembly because the type is not referenced at
                            // compile time.
                            object cudaLoadMode = Enum.Parse(typeof(ViDi2.IControl).Assembly.GetType("ViDi2.CudaLoadMode"), "Legacy");
                            // Arguments are a library access object, automatic GPU mode, null for
                            // the device list, and the debug logging switch from the global
                            // settings.
                            m_vidi = (ViDi2.IControl)candidateConstructor5arg.Invoke(new object[] { new ViDi2.Runtime.Local.LibraryAccess(false), GpuMode.Auto, null, GlobalConstants.Common.ViDiDebugLogging, cudaLoadMode });
                        }
                        else if (candidateConstructor4arg != null)
                        {
                            m_vidi = (ViDi2.IControl)candidateConstructor4arg.Invoke(new object[] { new ViDi2.Runtime.Local.LibraryAccess(false), GpuMode.Auto, null, GlobalConstants.Common.ViDiDebugLogging });
                        }
                        else
                        {
                            throw new System.Exception("Compatible constructor not found!");
                        }

                        ((ViDi2.Runtime.Local.Control)m_vidi).OptimizedGPUMemory((ulong)GlobalConstants.Common.ViDiOptmizedMemoryMB * 1024 * 1024);

                        ((ViDi2.Runtime.Local.Control)m_vidi).GlobalConfig($"max_process_count={GlobalConstants.Common.ViDiMaxProcessCount}");

                        // Called only if the runtime exposes StabilizeComputeDevices, with the GPU
                        // member of StabilizeMode parsed by name.
                        MethodInfo stabilizeMethod = typeof(ViDi2.Runtime.Local.Control).GetMethod("StabilizeComputeDevices");
                        if (stabilizeMethod != null)
                        {
                            object gpu = Enum.Parse(typeof(ViDi2.IControl).Assembly.GetType("ViDi2.StabilizeMode"), "GPU");
                            stabilizeMethod.Invoke(m_vidi, new object[] { (gpu) });
                        }

                        // Copies each non-blank line of the runtime's initialization log into this
                        // logger at debug level.
                        using (StringReader sr = new StringReader(m_vidi.LogMessages.InnerText))
                        {
                            string str;
                            while ((str = sr.ReadLine()) != null)
                            {
                                if (!string.IsNullOrWhiteSpace(str))
                                {
                                    Log.DebugFormat("ViDi initialization log message: {0}", str);
                                }
                            }
                        }

                        // Workers are started only after the control is fully set up, because
                        // StartThreads reads the device list through ViDiControl; m_vidi is
                        // already set, so that call takes the fast path.
                        StartThreads();

                        Log.InfoFormat("ViDi initialized in {0:####0} ms", csw.Milliseconds);
                    }
                    else
                    {
                        // Lock not obtained within 50 ms: another thread is assumed to be building
                        // the control.
                        Log.InfoFormat("Waiting for ViDi to be initialized by another thread....");

                        // Polls every 50 ms with no timeout until m_vidi is non-null.
                        while (m_vidi == null)
                        {
                            System.Threading.Thread.Sleep(50);
                        }

                        Log.InfoFormat("ViDi initialized, continuing...");
                    }
                }
                catch (ViDi2.LicenseException)
                {
                    // License, runtime and other exceptions are logged and swallowed. The getter
                    // then returns whatever m_vidi holds, which is null if the failure came before
                    // or during construction.
                    Log.Error("ViDi License Not Found");
                }
                catch (ViDi2.Exception ex)
                {
                    Log.Error("ViDi General Exception", ex);
                }
                catch (System.Exception ex)
                {
                    Log.Error("Exception initializing ViDi", ex);
                }
                finally
                {
                    // The lock is released only if TryEnter obtained it; the waiting branch never
                    // held it.
                    if (lockObtained)
                    {
                        Monitor.Exit(_vidiControlLock);
                    }
                }

                csw.Stop();
                return m_vidi;
            }
        }

        /// <summary>
        /// Disposes the shared control, clears it so the next ViDiControl access builds a new one,
        /// and then stops the workers. If Dispose throws, the exception is swallowed, m_vidi keeps
        /// its value and StopThreads is not called.
        /// </summary>
        public static void Uninitialize()
        {
            if (m_vidi != null)
            {
                try
                {
                    Log.Debug("Uninitializing ViDi");
                    m_vidi.Dispose();
                    m_vidi = null;

                    StopThreads();
                }
                catch { }
            }
        }

        /// <summary>
        /// Static map from the unique name (display name plus a GUID) under which a workspace was
        /// added to the name shown to users; entries are added in LoadWorkspaceFromStream and
        /// removed in RemoveWorkspace.
        /// </summary>
        private static Dictionary<string, string> UniqueWorkspaceNameToDisplayName = new Dictionary<string, string>();

        /// <summary>
        /// Returns a list of computer devices currently available for use by ViDi.
        /// </summary>
        public static List<IComputeDevice> AvailableComputeDevices
        {
            // Reading this builds the shared control if it does not exist yet.
            get
            {
                return ViDiControl.ComputeDevices;
            }
        }

        /// <summary>
        /// Returns a list of selected computer devices
        /// </summary>
        public List<int> SelectedComputeDevices
        {
            // Returns the list itself, not a copy. CheckWorkspaceForHDMToolPaths,
            // LoadWorkspaceFromStream and InternalRun read it, and only its first entry decides
            // the HDM GPU.
            get { return _selectedComputeDevices; }
        }

        /// <summary>
        /// Returns true if the workspace contains any HDM tools
        /// </summary>
        public bool HasHDMTools
        { 
           // True only after CheckWorkspaceForHDMToolPaths has recorded at least one path for the
           // current workspace.
           get
            {
                return HDMToolPaths.Count > 0;
            }
        }

        /// <summary>
        /// Returns the display name for the loaded workspace (which might have a name including the random guid)
        /// </summary>
        public string WorkspaceFileName { get; set; }

        /// <summary>
        /// Gets or sets whether to show red results in the image.
        /// </summary>
        public bool ShowRedGraphics
        {
            // Same change-only notification pattern for all five display switches.
            get { return _showRedGraphics; }
            set
            {
                if (_showRedGraphics != value)
                {
                    _showRedGraphics = value;
                    OnChanged(SfShowGraphics);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether to show green results in the image.
        /// </summary>
        public bool ShowGreenGraphics
        {
            get { return _showGreenGraphics; }
            set
            {
                if (_showGreenGraphics != value)
                {
                    _showGreenGraphics = value;
                    OnChanged(SfShowGraphics);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether to show blue locate results in the image.
        /// </summary>
        public bool ShowBlueLocateGraphics
        {
            get { return _showBlueLocateGraphics; }
            set
            {
                if (_showBlueLocateGraphics != value)
                {
                    _showBlueLocateGraphics = value;
                    OnChanged(SfShowGraphics);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether to show blue read results in the image.
        /// </summary>
        public bool ShowBlueReadGraphics
        {
            get { return _showBlueReadGraphics; }
            set
            {
                if (_showBlueReadGraphics != value)
                {
                    _showBlueReadGraphics = value;
                    OnChanged(SfShowGraphics);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether to show corner text in the image (stream name, or HDM tools selected, etc).
        /// </summary>
        public bool ShowCornerText
        {
            get { return _showCornerText; }
            set
            {
                if (_showCornerText != value)
                {
                    _showCornerText = value;
                    OnChanged(SfShowGraphics);
                }
            }
        }


        /// <summary>
        /// Default construction leaves every input slot empty, ImageCount at 1 and all display
        /// switches on.
        /// </summary>
        public ViDiTool()
    : base()
    {
    }

    /// <summary>
    /// Only the input image slots are carried over, into a new list holding the same image
    /// references. The workspace, selected devices, HDM paths and display switches start at their
    /// defaults.
    /// </summary>
    public ViDiTool(ViDiTool otherTool)
    {
      m_inputImages = otherTool.m_inputImages.ToList();
    }

        /// <summary>
        /// Serialization constructor; the base class restores the serialized state, and the field
        /// initializers still create fresh result collections and an eight-slot image list.
        /// </summary>
        protected ViDiTool(SerializationInfo info, StreamingContext context) : base(info, context) { }


        /// <summary>
        /// Chains the four collections in the order blue, blue read, red, green, starting from an
        /// empty collection. Concat is deferred, so the sequence reflects the collections at the
        /// time it is enumerated, not at the time of this call.
        /// </summary>
        public IEnumerable<IViDiResult> GetAllToolResults()
        {
            IEnumerable<IViDiResult> tools = new ViDiResultCollection<IViDiResult>();

            if (BlueToolResults != null)
                tools = tools.Concat(BlueToolResults);

            if (BlueReadToolResults != null)
                tools = tools.Concat(BlueReadToolResults);

            if (RedToolResults != null)
                tools = tools.Concat(RedToolResults);

            if (GreenToolResults != null)
                tools = tools.Concat(GreenToolResults);

            return tools;
        }


        /// <summary>
        /// Gets the display name of a workspace as registered when it was loaded, or the workspace's own display name otherwise.
        /// </summary>
        /// <param name="workspace">The <see cref="IWorkspace"/> instance whose display name to determine.</param>
        /// <returns>The display name</returns>
        public string GetWorkspaceDisplayName(ViDi2.IWorkspace workspace)
        {
            // A null workspace gives null rather than throwing.
            if (workspace == null) return null;

            if (UniqueWorkspaceNameToDisplayName.ContainsKey(workspace.UniqueName))
                return UniqueWorkspaceNameToDisplayName[workspace.UniqueName];

            return workspace.DisplayName;
        }

        /// <summary>
        /// Unloads this instance's workspace from the shared control under the shared lock. Monitor
        /// locks are reentrant, so LoadWorkspaceFromStream can call this while already holding
        /// _vidiControlLock.
        /// </summary>
        protected void RemoveWorkspace()
        {
            var localControl = ViDiControl as ViDi2.Runtime.Local.Control;
            if (localControl != null)
                lock (_vidiControlLock)
                {
                    // Does nothing when no workspace is loaded or the control no longer lists it;
                    // in that case the name map entry and the Workspace property are left as they
                    // were.
                    if (Workspace != null && localControl.Workspaces.Contains(Workspace))
                    {
                        Log.InfoFormat("Unloading ViDi workspace: [{0}]", GetWorkspaceDisplayName(Workspace));
                        localControl.Workspaces.Remove(Workspace.UniqueName);
                        UniqueWorkspaceNameToDisplayName.Remove(Workspace.UniqueName);
                        Workspace = null;
                    }
                }
        }

        /// <summary>
        /// Collects the paths of the red and green tools in the workspace that expose an optimization target (HDM tools).
        /// Returns false if a tool is optimized for a GPU that is not available.
        /// </summary>
        protected bool CheckWorkspaceForHDMToolPaths()
        {
            // Rebuilt from scratch on each call. Only top-level tools of each stream are examined,
            // not their children.
            HDMToolPaths.Clear();
            foreach (ViDi2.IStream stream in Workspace.Streams)
            {
                foreach (ViDi2.ITool tool in stream.Tools)
                {
                    // Tools are recognized as HDM by having an OptimizeTarget property, read
                    // through reflection so that runtimes without it still load; the value is the
                    // name of the GPU the tool was optimized for.
                    PropertyInfo optimizeTargetProp = tool.GetType().GetProperty("OptimizeTarget");
                    if (optimizeTargetProp != null)
                    {
                        string optimizeTargetValue = (string)optimizeTargetProp.GetValue(tool);

                        string toolType = null;

                        // Only red and green tools are recorded; other tool kinds with
                        // OptimizeTarget are skipped.
                        if (tool is ViDi2.Runtime.IRedTool)
                            toolType = "Red";
                        else if (tool is ViDi2.Runtime.IGreenTool)
                            toolType = "Green";

                        if (toolType != null)
                        {
                            // A null target means the tool is not optimized for a particular GPU,
                            // so it is recorded without any device check.
                            if (optimizeTargetValue == null)
                            {
                                Log.Info($"HDM {toolType} Tool [{tool.Name}] is not TensorRT optimized");
                                HDMToolPaths.Add($"{stream.Name}/{tool.Name}");
                            }
                            else
                            {
                                // Finds an available device with the target's name. If devices are
                                // selected, that device must also have the index of the first
                                // selected one; with no selection, any device with the name will
                                // do.
                                IComputeDevice gpu = AvailableComputeDevices.FirstOrDefault(x => x.Name == optimizeTargetValue && (SelectedComputeDevices == null || SelectedComputeDevices.Count == 0 || x.Index == SelectedComputeDevices[0]));
                                if (gpu != null)
                                {
                                    Log.Info($"HDM {toolType} Tool [{tool.Name}] optimized for GPU [{gpu.Index}:{gpu.Name}], which exists!");
                                    HDMToolPaths.Add($"{stream.Name}/{tool.Name}");
                                }
                                else
                                {
                                    Log.Error($"HDM {toolType} Tool [{tool.Name}] optimized for GPU [{optimizeTargetValue}] which does not exist");
                                    // Returns at once on the first missing GPU. Paths gathered
                                    // before that point stay in HDMToolPaths, and later tools are
                                    // not examined.
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            // False also when the workspace simply has no HDM tools.
            return HDMToolPaths.Count > 0;

        }

        /// <summary>
        /// Loads the workspace into the ViDi control, reloading it for the selected GPU when it contains HDM tools.
        /// </summary>
        /// <param name="workspaceName">The "display name" of the workspace to load</param>
        /// <param name="s">The byte stream of the workspace to load</param>
        public bool LoadWorkspaceFromStream(string workspaceName, System.IO.Stream s)
        {
            // Any previous workspace is removed first, and all loading happens under the shared
            // lock. The method returns false when the control is not a local control, when the GPU
            // supplement check fails, when no workspace results, or on any exception.
            var localControl = ViDiControl as ViDi2.Runtime.Local.Control;

            if (localControl != null)
            {
                lock (_vidiControlLock)
                {

                    {
                        CogStopwatch csw = new CogStopwatch();
                        try
                        {
                            csw.Reset();
                            csw.Start();

                            // The old workspace is gone even if this load later fails.
                            RemoveWorkspace();

                            // With VisionPro minor version 10 or later and at least one GPU
                            // present, loading is refused unless the GPU supplement is installed.
                            if (GlobalConstants.VisionProVersionObject.MinorVersion >= 10 && AvailableComputeDevices.Count > 0 && !GlobalConstants.VisionProGPUSupplementInstalled)
                            {
                                Log.Error("VisionPro GPU supplement is not installed, not loading workspace!");
                                return false;
                            }

                            Log.Info($"Loading ViDi workspace: [{workspaceName}]");
                            // A fresh GUID suffix lets the same display name be loaded by several
                            // tools at once without a name clash in the control's workspace list.
                            string uniqueName = $"{workspaceName}-{Guid.NewGuid()}";

                            // The entry is made before Add, so it remains in the map if Add
                            // throws.
                            UniqueWorkspaceNameToDisplayName.Add(uniqueName, workspaceName);


                            // The first load consumes the stream; the HDM reload further down
                            // rewinds it.
                            Workspace = localControl.Workspaces.Add(uniqueName, s);

                            // Runtime 5.x has no HDM support, so any device selection is dropped
                            // and InternalRun later passes no GPU preference.
                            if (GlobalConstants.ViDiVersionNumber.StartsWith("5."))
                            {
                                // No HDM Before version 7.x
                                SelectedComputeDevices.Clear();
                            }

                            if (GlobalConstants.ViDiVersionNumber.StartsWith("7.") || GlobalConstants.ViDiVersionNumber.StartsWith("8."))
                            {
                                // The reload happens only when the workspace has HDM tools, every
                                // optimized tool's GPU exists, and at least one device is
                                // selected.
                                if (CheckWorkspaceForHDMToolPaths() && SelectedComputeDevices.Count > 0)
                                {
                                    MethodInfo saveWorkspaceMethod = typeof(ViDi2.Runtime.IWorkspace).GetMethod("Save");
                                    MethodInfo loadWorkspaceFile3Arg = null;
                                    MethodInfo loadWorkspaceStream3Arg = null;

                                    // Scans the Add overloads of the workspace list for a
                                    // three-argument form: either three strings (unique name, file
                                    // path, GPU spec) or a name, a Stream and a GPU spec.
                                    // Reflection is used because only some runtime assemblies have
                                    // these overloads.
                                    foreach (var mi in typeof(ViDi2.Runtime.IWorkspaceList).GetMethods().Where(x => x.Name == "Add"))
                                    {
                                        var pars = mi.GetParameters();
                                        if (pars.Length == 3)
                                        {
                                            if (pars.All(x => x.ParameterType == typeof(string)))
                                            {
                                                loadWorkspaceFile3Arg = mi;
                                            }
                                        }

                                        if (pars.Length == 3 && pars[0].ParameterType == typeof(string) && pars[1].ParameterType == typeof(System.IO.Stream) && pars[2].ParameterType == typeof(string))
                                        {
                                            loadWorkspaceStream3Arg = mi;
                                        }
                                    }

                                    // Only the first selected device is used for HDM tools.
                                    int selectedGPU = SelectedComputeDevices[0];
                                    // Appends the GPU index to every HDM path and joins them with
                                    // "/". Example: paths "Default/Analyze" and "Default/Classify"
                                    // with GPU 1 give "Default/Analyze/1/Default/Classify/1".
                                    string loadedOnGpus = string.Join("/", HDMToolPaths.Select(x => $"{x}/{selectedGPU}"));

                                    if (loadWorkspaceStream3Arg != null)
                                    {
                                        // Rewinds to the start because the first Add read the
                                        // stream to its end; this requires a seekable stream. The
                                        // same unique name is reused, so the name map entry stays
                                        // valid.
                                        s.Seek(0, SeekOrigin.Begin);
                                        Log.Info($"Re-loading ViDi Workspace from stream to enable HDM tools: [{workspaceName}]...");
                                        localControl.Workspaces.Remove(uniqueName);
                                        Workspace = (ViDi2.IWorkspace)loadWorkspaceStream3Arg.Invoke(localControl.Workspaces, new object[] { uniqueName, s, loadedOnGpus });
                                    }
                                    else if (loadWorkspaceFile3Arg != null && saveWorkspaceMethod != null)
                                    {
                                        Log.Info($"Re-loading ViDi Workspace from file to enable HDM tools: [{workspaceName}]...");
                                        // File fallback: the loaded workspace is saved to a
                                        // temporary .vrws file, removed, added again from that
                                        // file with the GPU spec, and the file is then deleted.
                                        string tempPath = Utils.GetTempFilePathWithExtension(".vrws");
                                        saveWorkspaceMethod.Invoke(Workspace, new object[] { tempPath });
                                        localControl.Workspaces.Remove(uniqueName);
                                        Workspace = (ViDi2.IWorkspace)loadWorkspaceFile3Arg.Invoke(localControl.Workspaces, new object[] { uniqueName, tempPath, loadedOnGpus });
                                        System.IO.File.Delete(tempPath);
                                    }
                                }
                            }

                            csw.Stop();

                            // Covers a null result from either the first Add or the reflective
                            // reload.
                            if (Workspace == null)
                            {
                                Log.Error("Failed to load ViDi workspace!");
                                return false;
                            }

                            Log.Info($"ViDi workspace loaded in {csw.Milliseconds:####0} ms");
                            // Logs the stream names; a workspace with no streams loads without
                            // this message, and InternalRun later refuses to run it.
                            if (Workspace.Streams.Count > 1)
                            {
                                Log.Info($"Using ViDi streams [{String.Join(", ", Workspace.Streams.Select(x => x.Name).ToArray())}]");
                            }
                            else if (Workspace.Streams.Count == 1)
                            {
                                Log.Info($"Using ViDi stream [{Workspace.Streams.ElementAt(0).Name}]");
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // Exceptions inside the lock give false without raising SfWorkspace.
                            Log.Error("Exception loading ViDi workspace", ex);
                            return false;
                        }
                    }
                }

                // Raised after the lock is released, and only on success.
                OnChanged(SfWorkspace);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Starts one worker per available compute device, named Worker-0, Worker-1 and so on. The
        /// worker at position i is the one that EnqueueAndProcessWorkItem reaches through GPU index
        /// i.
        /// </summary>
        protected static void StartThreads()
        {
            // A restart after StopThreads clears the shutdown request it left set.
            _terminate.Reset();
            // Reads the device list through ViDiControl, which is already built when this is
            // called from there.
            int numDevices = AvailableComputeDevices.Count;

            for (int i = 0; i < numDevices; i++)
            {
                // In previous versions of ViDi this had to be -1 for TensorRT optimized tools to allow them to run on the wrong GPU, but this is no longer
                // necessary (and may be harmful) on recent versions of ViDi.
                int gpu = i;
                string threadName = $"Worker-{i}";

                if (GlobalConstants.ViDiVersionNumber.StartsWith("5.")) // No HDM Before version 7.x
                {
                    gpu = -1;
                }

                // Each worker is added to the static list before it starts, so the list order
                // matches the GPU index.
                var worker = new ViDiWorker() { GPUIndex = gpu, ThreadName = threadName };
                _workers.Add(worker);
                worker.Start();
            }
        }

        /// <summary>
        /// Requests shutdown, stops every worker and empties the pool, so a later StartThreads
        /// builds a new set.
        /// </summary>
        protected static void StopThreads()
        {
            // The terminate event stays set until StartThreads resets it, so after this call
            // EnqueueAndProcessWorkItem returns "Shutdown Requested" at once.
            _terminate.Set();
            // Each worker is stopped after the event is set, so any caller blocked in
            // EnqueueAndProcessWorkItem is released by _terminate.
            foreach (var worker in _workers)
            {
                worker.Stop();
            }
            _workers.Clear();
        }

        /// <summary>
        /// Editor control type reported to the host, the same type named in the Editor attribute on
        /// the class.
        /// </summary>
        public override System.Type EditControl
        {
            get
            {
                return typeof(ViDiToolEdit);
            }
        }

        /// <summary>
        /// Removes the workspace now and skips finalization, since Dispose(false) in the finalizer
        /// has nothing to do here.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path does any work; it unloads the workspace from the shared control.
        /// NotInitializedException from that path is ignored.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    RemoveWorkspace();
                }
                catch (NotInitializedException)
                {
                }
            }
        }

        /// <summary>
        /// Calls Dispose(false), which does nothing in this override.
        /// </summary>
        ~ViDiTool()
        {
            Dispose(false);
        }

        /// <summary>
        /// Cloning goes through the copy constructor, so a clone shares the input images but has no
        /// workspace loaded.
        /// </summary>
        protected override object Clone()
        {
            return new ViDiTool(this);
        }

        /// <summary>
        /// Guards creation of the shared control and every change to its workspace list.
        /// </summary>
        public static readonly object _vidiControlLock = new object();
        /// <summary>
        /// Manual-reset event that stays signalled from StopThreads until the next StartThreads, so
        /// every wait in EnqueueAndProcessWorkItem ends at once while it is set.
        /// </summary>
        private static System.Threading.ManualResetEvent _terminate = new System.Threading.ManualResetEvent(false);
        /// <summary>
        /// Static worker pool; a worker's position in this list is the GPU index that callers use.
        /// </summary>
        private static List<ViDiWorker> _workers = new List<ViDiWorker>();
        /// <summary>
        /// Wraps one stream run in a work item, hands that item to the chosen workers and blocks
        /// until it completes or shutdown is requested. The sample and message come from the
        /// completed item. -1 means shutdown, and any other value is the worker's result.
        /// </summary>
        protected static CogToolResultConstants EnqueueAndProcessWorkItem(ViDi2.IStream stream, List<ViDi2.IImage> images, List<int> gpus, out ViDi2.ISample sample, out string message)
        {
            message = string.Empty;
            sample = null;
            ViDiWorkItem work = new ViDiWorkItem() { Stream = stream, Images = images, GPUs = gpus };

            // Highest valid GPU index; with no workers it is -1, so any requested index counts as
            // invalid.
            int maxGPU = _workers.Count - 1;
            // Example: two workers give maxGPU 1, so a request for [0, 2] is logged and treated as
            // no preference. Only indexes above the maximum are checked.
            if (gpus != null && gpus.Any(x => x > maxGPU))
            {
                Log.Warn($"Invalid GPUs specified [{string.Join(",", gpus)}], max is [{maxGPU}], processing image without specifying GPU...");
                gpus = null;
            }

            // With no preference the same work item object is queued on every worker.
            if (gpus == null || gpus.Count == 0)
            {
                for (int i = 0; i < _workers.Count; i++)
                {
                    _workers[i].EnqueueItem(work);
                }
            }
            else
            {
                // Otherwise only the listed workers get the item; a duplicate index queues it
                // twice on the same worker.
                foreach (int gpu in gpus)
                {
                    _workers[gpu].EnqueueItem(work);
                }
            }

            // Blocks without a timeout until the item signals Completed or shutdown is requested.
            WaitHandle.WaitAny(new WaitHandle[] { work.Completed, _terminate });

            // Shutdown is checked first, so if both handles are signalled the run is reported as
            // shut down and the item's result is ignored.
            if (_terminate.WaitOne(0)) // Quitting
            {
                sample = null;
                message = "Shutdown Requested";
                return (CogToolResultConstants)(-1);
            }
            else
            {
                sample = work.Sample;
                message = work.Message;

                return work.Result;
            }
        }

        /// <summary>
        /// The current record holds only the first input image; the other slots are not shown.
        /// </summary>
        protected override void InternalCreateCurrentRecord(ICogRecord newRecord, int mycurrentRecordEnable)
    {
            CogRecord record = new CogRecord("InputImage", typeof(ICogImage), CogRecordUsageConstants.Result, false, m_inputImages[0], "InputImage");
            newRecord.SubRecords.Add(record);
        }

        /// <summary>
        /// Builds the last-run record: the first input image with a "Results" sub-record of
        /// graphics from the result types whose display switch is on. Any exception is swallowed,
        /// and newRecord then gets no sub-record.
        /// </summary>
        protected override void InternalCreateLastRunRecord(ICogRecord newRecord, int lastRunRecordEnable, int lastRunRecordDiagEnable)
        {
            try
            {
                CogRecord record = new CogRecord("InputImage", typeof(ICogImage), CogRecordUsageConstants.Input | CogRecordUsageConstants.Result, false, m_inputImages[0], "InputImage");

                // Result graphics are produced by processing this tool's current results into a
                // temporary JobResult.
                JobResult jr = new JobResult();
                (new ViDiToolResult(Name, null, true)
                {
                    ToolRan = true
                }).Process(this, null, null, jr, null);

                CogGraphicInteractiveCollection gic = new CogGraphicInteractiveCollection();

                // Each result type is drawn only if its own switch is on; results of other types
                // are never drawn.
                foreach (var toolResult in jr.ToolResults.OfType<ViDiToolResultBase>())
                {
                    // Add vi.Di red, green and blue tool results to the result graphics
                    if ((ShowRedGraphics && toolResult.ToolType == typeof(ViDiRedResult)) ||
                         (ShowGreenGraphics && toolResult.ToolType == typeof(ViDiGreenResult)) ||
                         (ShowBlueLocateGraphics && toolResult.ToolType == typeof(ViDiBlueResult)) ||
                         (ShowBlueReadGraphics && toolResult.ToolType == typeof(ViDiBlueReadResult)))
                    {
                        // Graphics are built against the first input image.
                        foreach (var graphic in toolResult.GetGraphics(m_inputImages[0]))
                        {
                            gic.Add(graphic);
                        }
                    }
                }

                CogRecord gicrecord = new CogRecord("Results", typeof(CogGraphicInteractiveCollection), CogRecordUsageConstants.Input | CogRecordUsageConstants.Result, false, gic, "Results");
                record.SubRecords.Add(gicrecord);

                // The image record is attached to newRecord only after its graphics sub-record is
                // complete.
                newRecord.SubRecords.Add(record);
            }
            catch { }
        }

        /// <summary>
        /// Runs every workspace stream on the non-null input images and rebuilds the four result
        /// collections. The return value starts as the worker's result for each stream and becomes
        /// Reject when a view fails its check. Because result is reassigned for each stream, the
        /// value returned comes from the last stream processed. -1 reports a missing input, a
        /// missing workspace or a shutdown.
        /// </summary>
        protected override CogToolResultConstants InternalRun(ref string message)
    {
      ViDi2.ISample sample = null;
      CogToolResultConstants result = default;

      // Both precondition failures return -1 before the result collections are touched, so results
      // from the previous run remain.
      if (m_inputImages[0] == null)
      {
        message = "No input image specified";
        return (CogToolResultConstants)(-1);
      }

      if (Workspace == null || Workspace.Streams.Count == 0)
      {
                message = "No stream selected, check that workspace is loaded and license is present!";
                Log.Error(message);
                return (CogToolResultConstants)(-1);
      }

            // Empty slots are skipped and the rest keep their order, so slots 1 and 3 filled give
            // a two-image list. Each image is wrapped in an EiImage, and the wrappers are disposed
            // after all streams have run.
            List<ViDi2.IImage> images = m_inputImages.Where(image => image != null).Select(x => (ViDi2.IImage)new EiImage(x)).ToList();
            // A copy of the selection, so removing invalid entries in EnqueueAndProcessWorkItem
            // does not touch the stored list; an empty selection becomes null, meaning any worker.
            List<int> gpus = SelectedComputeDevices.ToList();

            if (gpus.Count == 0)
            {
                gpus = null;
                Log.Debug($"Processing stream with no GPU preference, supplying null");
            }
            else
            {
                Log.Debug($"Processing stream with {gpus.Count} GPUs, supplying IDs [{string.Join(", ", gpus)}]");
            }

            // Change events are held back while the collections are cleared and refilled, so
            // listeners see one notification per collection after the run instead of one per
            // result.
            BlueToolResults.SuspendChangedEvent();
            BlueReadToolResults.SuspendChangedEvent();
            GreenToolResults.SuspendChangedEvent();
            RedToolResults.SuspendChangedEvent();

            BlueToolResults.Clear();
            BlueReadToolResults.Clear();
            GreenToolResults.Clear();
            RedToolResults.Clear();

            // Streams are processed one after another; results from every stream are collected
            // into the same four collections.
            foreach (var stream in Workspace.Streams)
            {
                result = EnqueueAndProcessWorkItem(stream, images, gpus, out sample, out message);

                // On shutdown the loop stops and -1 is returned; results from streams finished
                // earlier stay in the collections.
                if (result == (CogToolResultConstants)(-1))
                {
                    break;
                }

                {   // VisionPro doesn't support transforms other than linear, so collapse any other transform into it's linear equivalent
                    // Takes the transform from pixel space ("#") to the image's selected space
                    // ("."). A non-linear transform is replaced by its linear approximation at (0,
                    // 0), because the result types take a linear transform.
                    var sourceTransform = m_inputImages[0].GetTransform(".", "#");
                    CogTransform2DLinear cogTransformLinear;
                    if (!sourceTransform.Linear)
                        cogTransformLinear = sourceTransform.LinearTransform(0, 0);
                    else
                        cogTransformLinear = (CogTransform2DLinear)sourceTransform;

                    // Markings are read by position from their Values; null markings and markings
                    // with no views add nothing.
                    for (int j = 0; j < sample.Markings.Count; j++)
                    {
                        var marking = sample.Markings.Values.ElementAt(j);
                        if (marking == null)
                        {
                            continue;
                        }

                        if (marking.Views == null || marking.Views.Count == 0)
                        {
                            continue;
                        }

                        // The multiple flag and the view index i are given to every result built
                        // from this marking, so results from a marking with several views can be
                        // told apart.
                        bool multiple = marking.Views.Count > 1;

                        for (int i = 0; i < marking.Views.Count; i++)
                        {
                            ViDi2.IView view = marking.Views[i];

                            if (view == null)
                            {
                                continue;
                            }

                            // Red view: a Fail result turns the run into Reject.
                            if (view is ViDi2.IRedView redView)
                            {
                                var redResult = new ViDiRedResult(redView, cogTransformLinear, multiple, i);
                                if (redResult.Result == ViDiResult.Fail)
                                    result = CogToolResultConstants.Reject;
                                RedToolResults.Add(redResult);
                            }
                            else if (view is ViDi2.IBlueView blueView)
                            {
                                // A blue view is treated as a read view when AsBlueReadView
                                // returns one, otherwise as a locate view; each kind rejects when
                                // it found nothing (no features, or no matches).
                                var blueReadView = blueView.AsBlueReadView();
                                if (blueReadView != null)
                                {
                                    if (blueReadView.Features.Count == 0)
                                        result = CogToolResultConstants.Reject;
                                    BlueReadToolResults.Add(new ViDiBlueReadResult(blueReadView, cogTransformLinear, multiple, i));
                                }
                                else
                                {
                                    if (blueView.Matches.Count == 0)
                                        result = CogToolResultConstants.Reject;
                                    BlueToolResults.Add(new ViDiBlueResult(blueView, cogTransformLinear, multiple, i));
                                }
                            }
                            else if (view is ViDi2.IGreenView greenView)
                            {
                                // Green view: a missing best tag turns the run into Reject.
                                if (greenView.BestTag == null)
                                    result = CogToolResultConstants.Reject;
                                GreenToolResults.Add(new ViDiGreenResult(greenView, cogTransformLinear, multiple, i));
                            }
                        }
                    }
                }
            }

            // The image wrappers are disposed after the last stream, including after a shutdown
            // break.
            images.ForEach(x => x.Dispose());
            images.Clear();

            // Releases the held-back change events, one per collection.
            BlueToolResults.ResumeAndRaiseChangedEvent();
            BlueReadToolResults.ResumeAndRaiseChangedEvent();
            GreenToolResults.ResumeAndRaiseChangedEvent();
            RedToolResults.ResumeAndRaiseChangedEvent();

            // Then raises the tool's own change flags for each result kind, followed by 0x2.
            OnChanged(SfBlueToolResults);
            OnChanged(SfBlueReadToolResults);
            OnChanged(SfRedToolResults);
            OnChanged(SfGreenToolResults);
            OnChanged(0x2);

      return result;
    }

        /// <summary>
        /// Depth-first list of tools in pre-order. With a root it returns the root and all its
        /// descendants; with only a stream it does this for each top-level tool; with both null it
        /// returns an empty list. Example: top-level A with children B and C, then D, gives A, B,
        /// C, D.
        /// </summary>
        public static List<ViDi2.ITool> GetToolListRecursive(ViDi2.IStream stream, ViDi2.ITool root = null)
        {
            var list = new List<ViDi2.ITool>();
            // The stream is only read at the top level; recursive calls pass null for the stream
            // and a tool as root.
            if (root == null && stream != null)
            {
                foreach (var tool in stream.Tools)
                {
                    list.AddRange(GetToolListRecursive(null, tool));
                }
            }
            else if (root != null)
            {
                list.Add(root);
                foreach (var child in root.Children)
                {
                    list.AddRange(GetToolListRecursive(null, child));
                }
            }
            return list;
        }


        /// <summary>
        /// An output is valid when its root property is one of the result collections and that
        /// collection is non-empty. Paths with no root name, and all other properties, are always
        /// valid.
        /// </summary>
        public override bool IsOutputValid(ToolPropertyInfo prop)
        {
            var propertyName = VisionProToolProperties.GetRootPropertyName(prop?.Path);
            if (propertyName == null)
                return true;

            // The cases compare against the property names through nameof, so renaming a
            // collection property keeps this switch in step.
            switch (propertyName)
            {
                case nameof(BlueToolResults): return BlueToolResults.Count > 0;
                case nameof(BlueReadToolResults): return BlueReadToolResults.Count > 0;
                case nameof(RedToolResults): return RedToolResults.Count > 0;
                case nameof(GreenToolResults): return GreenToolResults.Count > 0;
            }

            return true;

        }

    }
}
