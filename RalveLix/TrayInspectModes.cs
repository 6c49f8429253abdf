namespace RalveLix
{
    public enum TrayDisplayMode { Normal, All, PassOnly, FailOnly }
    /// <summary>
    /// Order matters: the settings panel casts radio indices 0, 1 and 2 to Normal, All and None.
    /// </summary>
    public enum TrayPartPresentMode { Normal, All, None, }

    internal static class TrayToolBlocks
    {
        public const int PreProcessing = 0;       // preprocessed images
        public const int TrayDefinitions = 1;     // user can draw ROI on image to define a single tray. this encloses each pocket; different from image synthesys ROIs.
        public const int PocketInspection = 2;    // inspect all pockets on the tray defined in block1.
        public const int PartPresentCheck = 3;    // reference part present check.
        public const int NumRequiredBlocks = 4;
    }
}
