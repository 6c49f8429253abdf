/*
 * Marks a packet as either a request or its answer.
 */
namespace Cognex.PLCDirect
{
    public enum PacketDirection
    {
        Request, Answer
    }
}
