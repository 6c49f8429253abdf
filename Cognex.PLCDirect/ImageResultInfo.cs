namespace Cognex.PLCDirect
{
    /// <summary>
    /// One image of a job verification and whether the job judged it as expected (null until it has run).
    /// </summary>
    public class ImageResultInfo
    {
        public string ImagePath { get; set; }
        public bool? CorrectResult { get; set; }
    }
}
