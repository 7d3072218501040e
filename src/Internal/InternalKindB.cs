/*
 * Four internal members, Item0 through Item3, take implicit values 0 to 3.
 */
namespace OpcUaGateway.Internal
{
    internal enum InternalKindB
    {
        Item0,
        Item1,
        Item2,
        Item3
    }
}
