/*
 * Array tag of ushort elements, with all behaviour from GenericArrayTag.
 */
namespace Cognex.PLCDirect
{
    public class WordArrayTag : GenericArrayTag<ushort> { }
}
