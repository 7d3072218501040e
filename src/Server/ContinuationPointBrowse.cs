#region Using Directives
#region Using Directives

using OpcUaGateway.Core;
#endregion

#endregion

namespace OpcUaGateway.Server
{
    #region ContinuationPointBrowse Class
    #region ContinuationPointBrowse Class

    /// <summary>
    ///  Defines a class that manages the continuation points for browsing
    /// </summary>
    public class ContinuationPointBrowse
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
        /// The maximum references per node
        /// </summary>
        public int MaxReferencesPerNode;
        /// <summary>
        /// The Desc
        /// </summary>
        public BrowseDescription Desc
        { get;protected set; }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Desc">The desc</param>
        /// <param name="MaxReferencesPerNode">The max References Per Node </param>
        public ContinuationPointBrowse(BrowseDescription Desc, int MaxReferencesPerNode)
        {
            // A new point starts invalid at offset 0, so nothing can be resumed until the caller
            // sets IsValid. MaxReferencesPerNode keeps the limit from the original browse request.
            this.Desc = Desc;
            this.MaxReferencesPerNode = MaxReferencesPerNode;
            IsValid = false;
            Offset = 0;
        }
        #endregion
        #endregion
    }
    #endregion
    #endregion
}
