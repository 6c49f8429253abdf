/*
 * Stages of a job verification run, numbered 0 to 3 in order.
 */
namespace Cognex.PLCDirect
{
    public enum JobVerificationState
    {
        NotStarted = 0, WaitingToRun = 1, Running = 2, Finished = 3
    }
}
