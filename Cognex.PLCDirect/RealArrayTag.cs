/*
 * Array tag of float elements, with all behaviour from GenericArrayTag.
 */
namespace Cognex.PLCDirect
{
    public class RealArrayTag : GenericArrayTag<float> { }
}
