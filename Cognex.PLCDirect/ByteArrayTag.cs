/*
 * Array tag of byte elements, with all behaviour from GenericArrayTag.
 */
namespace Cognex.PLCDirect
{
    public class ByteArrayTag : GenericArrayTag<byte> { }
}
