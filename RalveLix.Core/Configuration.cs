using Cognex.PLCDirect;
using RalveLix.ConfigurationUtil.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace RalveLix.Configuration
{
    /// <summary>
    /// A settings file stored as XML. Elements the class no longer knows are handed to
    /// IBackwardCompatibilitySerializer.OnUnknownElementFound of the object being read.
    /// </summary>
    public abstract class ConfigBase
    {
        [XmlIgnore]
        public string FilePath { get; set; }

        /// <summary>
        /// A missing file gives the defaults; with createIfMissing they are written to it and created is true.
        /// </summary>
        public static T LoadFromFile<T>(string path, out bool created, bool createIfMissing = false) where T : ConfigBase, new()
        {
            created = false;
            T config;
            if (File.Exists(path))
            {
                var serializer = new XmlSerializer(typeof(T));
                serializer.UnknownElement += (sender, e) =>
                    (e.ObjectBeingDeserialized as IBackwardCompatibilitySerializer)?.OnUnknownElementFound(e.Element.Name, e.Element);
                using (var stream = File.OpenRead(path))
                {
                    config = (T)serializer.Deserialize(stream);
                }
                config.FilePath = path;
                return config;
            }

            config = new T { FilePath = path };
            if (createIfMissing)
            {
                config.Save();
                created = true;
            }
            return config;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            var serializer = new XmlSerializer(GetType());
            using (var stream = File.Create(FilePath))
            {
                serializer.Serialize(stream, this);
            }
        }
    }

    /// <summary>
    /// One camera's settings file (".cam") in CameraSettingsRoot.
    /// </summary>
    public class CameraConfiguration : ConfigBase
    {
        public string CameraName { get; set; } = string.Empty;
    }

    /// <summary>
    /// A hybrid camera's settings file (".hyb").
    /// </summary>
    public class CameraHybridConfiguration : CameraConfiguration
    {
    }
}

namespace RalveLix.Configuration.ConfigItems
{
    /// <summary>
    /// Settings shared by every instance of the inspection program and read by the server.
    /// </summary>
    public class CommonConfiguration : ConfigBase
    {
        public int DesiredInstances { get; set; } = 1;
        public bool StartWithWindows { get; set; } = true;
        public string DataStorageDir { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Cognex", "RalveLix", "DataStorage");
        public int DelayBetweenImageDeletesMilliseconds { get; set; } = 10;

        /// <summary>
        /// The ViDi runtime's settings: its debug log, how many processes it may run at once and the GPU memory
        /// (MB) it sets aside for optimized tools.
        /// </summary>
        public bool ViDiDebugLogging { get; set; }
        public int ViDiMaxProcessCount { get; set; } = 1;
        public int ViDiOptmizedMemoryMB { get; set; }

        /// <summary>
        /// The network cards the cameras are on, set by the configuration utility.
        /// </summary>
        public List<NetworkInterfaceInfo> NetworkInterfaces { get; set; } = new List<NetworkInterfaceInfo>();
    }
}

namespace RalveLix.ConfigurationUtil.Model
{
    /// <summary>
    /// A network card: its address as the system reports it, or as the configuration keeps it with the instance
    /// of the inspection program that uses its cameras.
    /// </summary>
    public class NetworkInterfaceInfo
    {
        public string InterfaceName { get; set; }
        public string IP { get; set; }
        public string Netmask { get; set; }
        public string Gateway { get; set; }
        public bool Ignore { get; set; }
        public int InstanceNumber { get; set; }
    }
}
