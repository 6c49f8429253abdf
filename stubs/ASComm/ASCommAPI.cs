// Stand-in for the ASComm client library's namespace ASCommAPI.Base, written from the product's
// caller PLCServer.cs, which imports that namespace but uses none of its types. A namespace exists
// in an assembly only through a type in it, so this file declares one internal type and nothing else.
namespace ASCommAPI.Base
{
    internal static class NamespaceHolder
    {
    }
}
