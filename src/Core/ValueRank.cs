namespace OpcUaGateway.Core
{
    /// <summary>
    /// 模拟OPC中的ValueRank.xml
    /// </summary>
    public enum ValueRank
    {
        // Summary:
        //     Indicates that the Value may have one or more dimensions.

        OneOrMoreDimensions = 0,
        //
        // Summary:
        //     Indicates that the Value has one dimensions.
        OneDimension = 1,
        //
        // Summary:
        //     Indicates that the Value is a scalar.
        Scalar = -1,
        //
        // Summary:
        //     Indicates that the Value may be a scalar or an array with one or more dimensions.
        Any = -2,
        //
        // Summary:
        //     Indicates that the Value may be a scalar or a one dimensional array.
        ScalarOrOneDimension = -3,
    }
}
