/*
 * Same unsigned 16-bit behaviour as WordTag, under its own type name.
 */
namespace Cognex.PLCDirect
{
    public class UIntTag : WordTag { }
}
