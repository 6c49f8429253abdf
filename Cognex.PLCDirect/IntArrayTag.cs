/*
 * Array tag of short elements, with all behaviour from GenericArrayTag.
 */
namespace Cognex.PLCDirect
{
    public class IntArrayTag : GenericArrayTag<short> { }
}
