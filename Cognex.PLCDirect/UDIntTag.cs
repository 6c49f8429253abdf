/*
 * Same unsigned 32-bit behaviour as DWordTag, under its own type name.
 */
namespace Cognex.PLCDirect
{
    public class UDIntTag : DWordTag { }
}
