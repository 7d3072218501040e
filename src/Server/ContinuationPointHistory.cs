#region Using Directives
#region Using Directives

using OpcUaGateway.Core;
#endregion

#endregion

namespace OpcUaGateway.Server
{
    #region ContinuationPointHistory Class
    #region ContinuationPointHistory Class

    /// <summary>
    ///  Defines a class that manages the continuation points for history read
    /// </summary>
    public class ContinuationPointHistory
    {
        #region Public Members
        #region Public Members

        /// <summary>
        /// Whether the continuation Point is valid
        /// </summary>
        public bool IsValid;
        /// <summary>
        /// The offset
        /// </summary>
        public int Offset;
        /// <summary>
        /// The details
        /// </summary>
        public object Details;
        /// <summary>
        /// The return times
        /// </summary>
        public TimestampsToReturn ReturnTimes;
        /// <summary>
        /// The ReadId
        /// </summary>
        public HistoryReadValueId ReadId;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Details">The details</param>
        /// <param name="ReturnTimes">The return times</param>
        /// <param name="ReadId">The HistoryReadValueId</param>
        public ContinuationPointHistory(object Details, TimestampsToReturn ReturnTimes, HistoryReadValueId ReadId)
        {
            // Details is typed object, so any kind of history-read details can be stored, together
            // with the timestamps choice and the node being read. A new point starts invalid at
            // offset 0 and cannot be resumed until the caller sets IsValid.
            this.Details = Details;
            this.ReturnTimes = ReturnTimes;
            this.ReadId = ReadId;
            IsValid = false;
            Offset = 0;
        }
        #endregion
        #endregion
    }
    #endregion
    #endregion
}
