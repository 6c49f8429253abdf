/*
 * Array tag of double elements, with all behaviour from GenericArrayTag.
 */
namespace Cognex.PLCDirect
{
    public class LRealArrayTag : GenericArrayTag<double> { }
}
