/*
 * Holds the details of one server session as plain get/set properties: endpoint, session id, name,
 * user, identity token type and last contact time. None of them are validated or locked.
 */
using OpcUaGateway.Core;
using System;

namespace OpcUaGateway.Server
{
    public class OpcUaSession
    {
        private string _endpoint;
        /// <summary>
        /// Nullable, so a session with no id assigned (null) stays distinct from an id of zero.
        /// </summary>
        private uint? _sessionId;
        private string _sessionName;
        private string _userName;
        private UserIdentityTokenType _userIdentityTokenType;
        /// <summary>
        /// Null until a caller sets it, since nothing in this class updates it.
        /// </summary>
        private DateTime? _lastContactTime;

        public string Endpoint { get { return _endpoint; } set { _endpoint = value; } }
        public uint? SessionId { get { return _sessionId; } set { _sessionId = value; } }
        public string SessionName { get { return _sessionName; } set { _sessionName = value; } }
        public string UserName { get { return _userName; } set { _userName = value; } }
        public UserIdentityTokenType UserIdentityTokenType { get { return _userIdentityTokenType; } set { _userIdentityTokenType = value; } }
        public DateTime? LastContactTime { get { return _lastContactTime; } set { _lastContactTime = value; } }
    }
}
