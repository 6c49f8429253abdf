namespace RalveLix
{
    /// <summary>
    /// Serializable lets the verdict be binary-serialized with results.
    /// </summary>
    [System.Serializable]
    public enum ViDiResult
    {
        Pass,
        Fail,
        /// <summary>
        /// Unclassified covers results that are neither pass nor fail.
        /// </summary>
        Unclassified
    }

    public interface IViDiResult
    {
        string ToolName { get; }
    }
}
