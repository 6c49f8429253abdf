/*
 * Same unsigned 8-bit behaviour as ByteTag, under its own type name.
 */
namespace Cognex.PLCDirect
{
    public class USIntTag : ByteTag { }
}
