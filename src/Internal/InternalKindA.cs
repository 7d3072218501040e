/*
 * Six internal members, Item0 through Item5, take implicit values 0 to 5.
 */
namespace OpcUaGateway.Internal
{
    internal enum InternalKindA
    {
        Item0,
        Item1,
        Item2,
        Item3,
        Item4,
        Item5
    }
}
