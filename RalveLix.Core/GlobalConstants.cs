using RalveLix.Configuration;
using RalveLix.Configuration.ConfigItems;
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace RalveLix
{
    /// <summary>
    /// Paths, formats and shared settings of the product, read by the inspection program, the server and its workers.
    /// </summary>
    public static class GlobalConstants
    {
        /// <summary>
        /// The folder of the product's programs; the server finds RalveLix.exe and its workers here.
        /// </summary>
        public static string ExePath => Path.GetDirectoryName(typeof(GlobalConstants).Assembly.Location);

        public static string CameraSettingsRoot => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Cognex\\RalveLix", "CameraSettings");

        /// <summary>
        /// Matches a worker executable, "Server.FTPWorker.exe", with the worker name "FTP" in group 1.
        /// </summary>
        public const string ServerWorkerFormat = @"^Server\.(\w+)Worker\.exe$";

        public const string LogDateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        /// <summary>
        /// A time as part of a file name (no characters a file name cannot hold).
        /// </summary>
        public const string FileStampFormat = "yyyyMMdd_HHmmss";

        /// <summary>
        /// Camera configuration files in CameraSettingsRoot: ".cam" for a camera, ".hyb" for a hybrid camera.
        /// </summary>
        public static readonly string[] CameraFileExtensionsUpper = { ".CAM", ".HYB" };

        private static CommonConfiguration _common;

        /// <summary>
        /// The settings shared by every instance, loaded once from RalveLix.cfg in CameraSettingsRoot.
        /// </summary>
        public static CommonConfiguration Common => _common ??= ConfigBase.LoadFromFile<CommonConfiguration>(Path.Combine(CameraSettingsRoot, "RalveLix.cfg"), out _);

        public static bool StartWithWindowsEnabled => Common.StartWithWindows;

        private static Font _defaultGraphicFont;

        /// <summary>
        /// The font of the text the jobs draw over their images.
        /// </summary>
        public static Font DefaultGraphicFont => _defaultGraphicFont ??= new Font(FontFamily.GenericSansSerif, 12f);

        /// <summary>
        /// The version of the ViDi runtime beside the programs (ViDi2.dll), as "major.minor.build.revision".
        /// </summary>
        public static string ViDiVersionNumber => AssemblyName.GetAssemblyName(Path.Combine(ExePath, "ViDi2.dll")).Version.ToString();

        /// <summary>
        /// The version of VisionPro beside the programs (Cognex.VisionPro.dll).
        /// </summary>
        public static (int MajorVersion, int MinorVersion) VisionProVersionObject
        {
            get
            {
                var version = AssemblyName.GetAssemblyName(Path.Combine(ExePath, "Cognex.VisionPro.dll")).Version;
                return (version.Major, version.Minor);
            }
        }

        /// <summary>
        /// Whether VisionPro's GPU supplement, which lets ViDi run on a GPU, is installed; the product does not install it.
        /// </summary>
        public static bool VisionProGPUSupplementInstalled => false;

        /// <summary>
        /// Encrypts a setting such as a password for this machine; the result is Base64 text.
        /// </summary>
        public static string Encrypt(string plainText)
        {
            var data = ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText ?? string.Empty), null, DataProtectionScope.LocalMachine);
            return Convert.ToBase64String(data);
        }

        public static string Decrypt(string encryptedText)
        {
            if (string.IsNullOrEmpty(encryptedText)) return string.Empty;
            var data = ProtectedData.Unprotect(Convert.FromBase64String(encryptedText), null, DataProtectionScope.LocalMachine);
            return Encoding.UTF8.GetString(data);
        }
    }
}
