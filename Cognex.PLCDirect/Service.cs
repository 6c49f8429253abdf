/*
 * Service codes for read and write, each with a fixed number.
 */
namespace Cognex.PLCDirect
{
    public enum Service
    {
        Read = 0x33,
        Write = 0x34
    }
}
