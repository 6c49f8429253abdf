/*
 * Holds a single command code for multiple register read and write.
 */
namespace Cognex.PLCDirect
{
    public enum MotoCommand
    {
        MutipleRegisterReadWrite = 0x0301
    }
}
