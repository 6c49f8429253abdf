/*
 * Same unsigned 64-bit behaviour as LWordTag, under its own type name.
 */
namespace Cognex.PLCDirect
{
    public class ULIntTag : LWordTag { }
}
