/*
 * Turns an XML tag file into an OPC UA address space and runs the server-side callbacks for
 * sessions, endpoints and history. The constructor first loads or creates the server certificate
 * and RSA key, then builds the application description, then walks the tag file to add folder and
 * variable nodes to the inherited AddressSpaceTable, and finally starts a background sweep. The
 * session callbacks share the OpcUaSessions list, keyed by the channel's endpoint string, and all
 * but the user check take CntrlLck before touching it. Endpoint and description requests hand out
 * fresh copies built from the stored description and certificate. Event history reads generate
 * alarm events on the fly and advance a shared event counter.
 */
namespace OpcUaGateway.Server
{
    using Microsoft.Extensions.Logging;
    using OpcUaGateway.Core;
    using OpcUaGateway.Entity;
    using OpcUaGateway.Manager;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml.Linq;

    /// <summary>
    /// Subclass of Application whose overrides the base server calls for authentication, endpoint
    /// discovery, reads and history, while the constructor fills the base address space.
    /// </summary>
    public class SampleApplication : Application
    {
        /// <summary>
        /// Lock taken by the background sweep, SessionValidateClientApplication and
        /// SessionCloseClient, so that adding, refreshing and removing entries in OpcUaSessions
        /// does not interleave.
        /// </summary>
        private readonly object CntrlLck = new object();
        /// <summary>
        /// Starts at 1 and is raised by PlayRow; nothing else in this class reads it.
        /// </summary>
        protected int rowCount = 1;
        /// <summary>
        /// Source of the random LocalTime value placed in every generated event.
        /// </summary>
        protected Random rnd = new Random();
        /// <summary>
        /// Id given to the next generated event; CreateNewEvent reads it and callers increment it
        /// afterwards, so the counter is shared by history reads and PlayRow.
        /// </summary>
        protected ulong nextEventId = 1;

        /// <summary>
        /// Built once in the constructor with null discovery URLs, and never changed; every request
        /// gets a copy with the client's URL filled in.
        /// </summary>
        private readonly ApplicationDescription m_applicationDescription;

        /// <summary>Certificado do server</summary>
        private X509Certificate2 m_serverApplicationCertificate;

        /// <summary>Private key of the server</summary>
        private RSA m_serverApplicationPrivateKey;

        private Microsoft.Extensions.Logging.ILogger m_logger;
        /// <summary>
        /// Tracked client sessions, one per endpoint string; stays null until the first
        /// SessionValidateClientApplication call creates the list.
        /// </summary>
        public IList<OpcUaSession> OpcUaSessions { get; set; }

        /// <summary>
        /// Backed by the field that CreateOpcUaCertificate sets, either loaded from disk or freshly
        /// generated.
        /// </summary>
        public override X509Certificate2 ApplicationCertificate => m_serverApplicationCertificate;

        /// <summary>
        /// Key matching ApplicationCertificate, also set only by CreateOpcUaCertificate.
        /// </summary>
        public override RSA ApplicationPrivateKey => m_serverApplicationPrivateKey;

        #region Creacao de configuracoes do opc ua do server

        private List<DataValue> _batch;
        /// <summary>
        /// Order matters: the certificate must exist before any endpoint request exports it, and
        /// the tag tree must be in AddressSpaceTable before clients browse. A missing or malformed
        /// tag file makes XElement.Load throw out of the constructor.
        /// </summary>
        public SampleApplication(Microsoft.Extensions.Logging.ILogger logger)
        {
            m_logger = logger;
            #region Certificado do Opc

            // Never throws for a missing or unreadable certificate: that case falls back to
            // generating and saving a new pair.
            CreateOpcUaCertificate();

            #endregion Certificado do Opc

            #region Configura informacoes do server

            // Discovery URLs are left null on purpose so that
            // CopyApplicationDescriptionWithUpdatedUrls substitutes the URL of each request.
            m_applicationDescription = new ApplicationDescription(
                Consts.UriApplicationDescription,
                Consts.UriProduct,
                new LocalizedText(Consts.ProgramName, Consts.Locale),
                ApplicationType.Server,
                null,
                null,
                null);

            #endregion Configura informacoes do server

            #region Configura Tags

            // The root element itself never becomes a node; SetTags walks its children with a null
            // parent, which links top-level items directly under the standard Objects folder.
            XElement xe = XElement.Load(Consts.ConfigTagFilePath);
            SetTags(null, xe);

            #endregion Configura Tags
            // The loop has no exit condition, so the sweep runs for the life of the process; an
            // exception inside one pass is logged and the next pass still runs.
            Task.Run(() =>
            {
                while (true)
                {
                    try
                    {
                        // Sleeping before the check means the first sweep runs 30 s after
                        // construction; with the two-minute limit a silent session is removed
                        // between 2 and 2.5 minutes after its last contact.
                        System.Threading.Thread.Sleep(30000);
                        //Apagar sessao que nao teve contato a mais de 2 minutos
                        if (OpcUaSessions != null && OpcUaSessions.Count > 0)
                        {
                            lock (CntrlLck)
                            {
                                // Walking backwards keeps indexes valid after RemoveAt: removing
                                // item 3 of 5 only shifts items already visited.
                                for (int i = OpcUaSessions.Count - 1; i >= 0; i--)
                                {
                                    //2 minutos
                                    if (OpcUaSessions[i].LastContactTime < DateTime.Now.AddMinutes(-2))
                                    {
                                        // Logged before RemoveAt because the entry is read through
                                        // index i, which points to another entry once removed.
                                        m_logger?.LogInformation(Consts.WatchPointExcluidoSessao + OpcUaSessions[i].Endpoint);
                                        OpcUaSessions.RemoveAt(i);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        m_logger?.LogError(Consts.WatchPointSessionFalha + ex.Message);

                    }
                }
            });
        }

        /// <summary>
        /// Recursive walk of the tag XML. Folder and top-level elements both become folder nodes
        /// and their children are walked with that node as parent; plain elements become variables
        /// and their own children are not visited; any other element name is skipped. Every child
        /// must carry the name attribute, even ones that are skipped, because its Value is read
        /// before the name test.
        /// </summary>
        private void SetTags(NodeObject parentNO, XElement xe)
        {
            foreach (XElement xel in xe.Elements()) {
                XAttribute tagDescription = xel.Attribute(Consts.TagDescription);
                // Throws NullReferenceException when the name attribute is missing, which stops
                // the constructor.
                string tagName = xel.Attribute(Consts.TagName).Value;
                string tagDesc = string.Empty;
                if (tagDescription != null)
                {
                    tagDesc = tagDescription.Value;
                }

                // XName compared with a string through the implicit conversion, so only names
                // without an XML namespace match.
                if (xel.Name == Consts.FolderName)
                {
                    NodeObject folder = SetOpcUaFolder(parentNO, tagName, tagDesc);
                    SetTags(folder, xel);
                }
                else if (xel.Name == Consts.TopElementName)
                {
                    // Handled exactly like a folder: the same node shape and the same recursion.
                    NodeObject source = SetOpcUaFolder(parentNO, tagName, tagDesc);
                    SetTags(source, xel);
                }
                else if (xel.Name == Consts.ElementName)
                {
                    // Leaf case: the element's attributes describe one variable under the current
                    // parent.
                    SetOpcUaSourceRoot(parentNO, xel);
                }
            }
        }

        /// <summary>
        /// Creates a folder node whose string id is the parent's id path plus this tag, e.g. parent
        /// id "A" and tag "B" give "A", the separator, then "B". The browse name takes the full
        /// path while the display name keeps only the tag.
        /// </summary>
        private NodeObject SetOpcUaFolder(NodeObject parentNO, string tag, string desc)
        {
            string id = tag;
            if (parentNO != null)
            {
                // Reads the parent's string identifier, so parents must have been created here
                // with string ids in namespace 2.
                id = parentNO.Id.StringIdentifier + Consts.SeparatorOpc + tag;
            }

            NodeObject newFolder = new NodeObject(new NodeId(2, id),
                new QualifiedName(id),
                new LocalizedText(tag),
                new LocalizedText(desc),
                0,
                0,
                EventNotifiers.SubscribeToEvents);

            // Top-level folders hang under the Objects folder; nested ones are referenced only
            // from their parent.
            if (parentNO != null)
            {
                parentNO.References.Add(new ReferenceNode(new NodeId(UAConst.Organizes), newFolder.Id, false));
            }
            else
            {
                AddressSpaceTable[new NodeId(UAConst.ObjectsFolder)].References.Add(new ReferenceNode(new NodeId(UAConst.Organizes), newFolder.Id, false));
            }
            // Marks the node as a standard folder type for browsing clients.
            newFolder.References.Add(new ReferenceNode(new NodeId(UAConst.HasTypeDefinition), new NodeId(UAConst.FolderType), false));
            // If the id already exists, TryAdd returns false and the table keeps the earlier node,
            // while the Organizes reference added above still points at that id.
            AddressSpaceTable.TryAdd(newFolder.Id, newFolder);

            return newFolder;
        }

        private NodeObject SetOpcUaSourceRoot(NodeObject parentNO, string tag, string desc)
        {
            string id = tag;
            if (parentNO != null)
            {
                id = parentNO.Id.StringIdentifier + Consts.SeparatorOpc + tag;
            }

            NodeObject newSourceRoot = new NodeObject(new NodeId(2, id),
                new QualifiedName(tag),
                new LocalizedText(tag),
                new LocalizedText(desc),
                0,
                0,
                EventNotifiers.SubscribeToEvents);

            AddressSpaceTable[new NodeId(UAConst.ObjectsFolder)].References.Add(new ReferenceNode(new NodeId(UAConst.Organizes), newSourceRoot.Id, false));
            if (parentNO != null)
            {
                parentNO.References.Add(new ReferenceNode(new NodeId(UAConst.Organizes), newSourceRoot.Id, false));
            }
            newSourceRoot.References.Add(new ReferenceNode(new NodeId(UAConst.HasTypeDefinition), new NodeId(UAConst.ObjectsFolder), false));
            AddressSpaceTable.TryAdd(newSourceRoot.Id, newSourceRoot);

            return newSourceRoot;
        }

        /// <summary>
        /// Builds one variable node from a leaf element: name and type are required, description,
        /// access, array dimensions and default value shape the node, and the initial value comes
        /// from SetOpcUaSourceRootEndNode. The value is registered before the node itself is added
        /// to the table.
        /// </summary>
        private void SetOpcUaSourceRoot(NodeObject parentNO, XElement xel)
        {
            string tagName = xel.Attribute(Consts.TagName).Value;
            XAttribute tagDescription = xel.Attribute(Consts.TagDescription);
            string tagDesc = string.Empty;
            if (tagDescription != null)
            {
                tagDesc = tagDescription.Value;
            }

            // A missing type attribute throws NullReferenceException here; an empty one throws the
            // tag error below.
            string tagType = xel.Attribute(Consts.TagType).Value;

            string id = tagName;
            if (parentNO != null)
            {
                id = parentNO.Id.StringIdentifier + Consts.SeparatorOpc + tagName;
            }

            uint nodeDataType = 0;

            if (!string.IsNullOrEmpty(tagType))
            {
                // Reflection lookup: the type text must match a public static field name of
                // DataTypes exactly, case included, and that field must hold a boxed uint for the
                // unboxing cast. An unknown name makes GetField return null and the GetValue call
                // throw.
                nodeDataType = (uint)typeof(DataTypes)
                    .GetField(tagType)
                    .GetValue(null);
            }
            else
            {
                throw new Exception(Consts.TagInvalid + tagName + Consts.TagTypeInvalid);
            }
            // Namespace 0 with the numeric type id refers to the standard data type node.
            NodeId nodeTypes = new NodeId(0, nodeDataType);

            // Only an exact match with the read-write constant grants write access; any other text
            // means read-only, and a missing attribute throws.
            AccessLevel access = xel.Attribute(Consts.TagAreaAccess).Value == Consts.ReadWrite ? AccessLevel.CurrentReadOrWrite : AccessLevel.CurrentRead;

            // A missing attribute counts as scalar ("-1"); present values are trimmed before use.
            string arrayDimensions = xel.Attribute(Consts.TagArrayDimensions) == null ? "-1" : xel.Attribute(Consts.TagArrayDimensions).Value.Trim();
            List<uint> arrayDimensionList = null;

            // An attribute that is empty or only spaces is also treated as scalar.
            if (string.IsNullOrEmpty(arrayDimensions))
                arrayDimensions = "-1";

            // Any other text is a comma list of sizes: "3,4" gives [3, 4]. uint.Parse allows
            // spaces around each item but throws on negatives such as "-2" or on non-digits, which
            // stops the load.
            if (!string.IsNullOrEmpty(arrayDimensions) && !arrayDimensions.Equals("-1"))
            {
                arrayDimensionList = new List<uint>();
                foreach (string s in arrayDimensions.Split(','))
                {
                    arrayDimensionList.Add(uint.Parse(s));
                }
            }

            // Rank follows the list length: no list is scalar, one size is one dimension, two or
            // more sizes map to the one-or-more-dimensions rank.
            ValueRank valueRank = ValueRank.Scalar;

            if (arrayDimensionList == null)
            {
                valueRank = ValueRank.Scalar;
            }
            else if (arrayDimensionList.Count == 1)
            {
                valueRank = ValueRank.OneDimension;
            }
            else if (arrayDimensionList.Count >= 2)
            {
                valueRank = ValueRank.OneOrMoreDimensions;
            }

            XAttribute defaultValueAttribute = xel.Attribute(Consts.TagDefaultValue);
            // Empty string, not null, when the attribute is absent; SetOpcUaSourceRootEndNode
            // relies on that for its empty-value test.
            string defaultValue = string.Empty;

            if (defaultValueAttribute != null)
            {
                defaultValue = defaultValueAttribute.Value;
            }

            // Same id path rule as folders, in namespace 2, but browse and display names both use
            // only the tag name.
            NodeVariable newVariable = new NodeVariable(new NodeId(2, id),
                new QualifiedName(tagName),
                new LocalizedText(tagName),
                new LocalizedText(tagDesc),
                0,
                0,
                access,
                access,
                0.0,
                true,
                nodeTypes,
                valueRank);

            newVariable.References.Add(new ReferenceNode(new NodeId(UAConst.HasTypeDefinition), new NodeId(UAConst.BaseDataVariableType), false));

            // Stays null when the type id matches none of the branches below, so such a variable
            // is registered with a null value.
            object obj = null;
            if (nodeDataType == (uint)BuiltInTypeId.DoubleId)
            {
                obj = SetOpcUaSourceRootEndNode<double>(newVariable, arrayDimensionList, defaultValue);
            }
            else if (nodeDataType == (uint)BuiltInTypeId.BoolId)
            {
                obj = SetOpcUaSourceRootEndNode<bool>(newVariable, arrayDimensionList, defaultValue);
            }
            else if (nodeDataType == (uint)BuiltInTypeId.DateTimeId)
            {
                obj = SetOpcUaSourceRootEndNode<DateTime>(newVariable, arrayDimensionList, defaultValue);
            }
            else if (nodeDataType == (uint)BuiltInTypeId.Int16Id)
            {
                obj = SetOpcUaSourceRootEndNode<Int16>(newVariable, arrayDimensionList, defaultValue);
            }
            else if (nodeDataType == (uint)BuiltInTypeId.Int32Id)
            {
                obj = SetOpcUaSourceRootEndNode<Int32>(newVariable, arrayDimensionList, defaultValue);
            }
            else if (nodeDataType == (uint)BuiltInTypeId.Int64Id)
            {
                obj = SetOpcUaSourceRootEndNode<Int64>(newVariable, arrayDimensionList, defaultValue);
            }
            else if (nodeDataType == (uint)BuiltInTypeId.UInt16Id)
            {
                obj = SetOpcUaSourceRootEndNode<UInt16>(newVariable, arrayDimensionList, defaultValue);
            }
            else if (nodeDataType == (uint)BuiltInTypeId.UInt32Id)
            {
                obj = SetOpcUaSourceRootEndNode<UInt32>(newVariable, arrayDimensionList, defaultValue);
            }
            else if (nodeDataType == (uint)BuiltInTypeId.UInt64Id)
            {
                obj = SetOpcUaSourceRootEndNode<UInt64>(newVariable, arrayDimensionList, defaultValue);
            }
            else if (nodeDataType == (uint)BuiltInTypeId.FloatId)
            {
                obj = SetOpcUaSourceRootEndNode<float>(newVariable, arrayDimensionList, defaultValue);
            }
            else if (nodeDataType == (uint)BuiltInTypeId.SByteId)
            {
                obj = SetOpcUaSourceRootEndNode<SByte>(newVariable, arrayDimensionList, defaultValue);
            }
            else if (nodeDataType == (uint)BuiltInTypeId.ByteId)
            {
                obj = SetOpcUaSourceRootEndNode<Byte>(newVariable, arrayDimensionList, defaultValue);
            }
            else if (nodeDataType == (uint)BuiltInTypeId.StringId)
            {
                obj = SetOpcUaSourceRootEndNode<String>(newVariable, arrayDimensionList, defaultValue);
            }

            // Stores the initial value under the variable's id ahead of adding the node at the end
            // of this method.
            AddAddressSpaceValue(newVariable.Id, obj);

            //Liga a tag a origem
            if (parentNO != null)
            {
                // The parent gets the forward Organizes reference and the variable gets the same
                // type pointing back, with the flag set to true.
                parentNO.References.Add(new ReferenceNode(new NodeId(UAConst.Organizes), newVariable.Id, false));
                newVariable.References.Add(new ReferenceNode(new NodeId(UAConst.Organizes), parentNO.Id, true));
            }
            else
            {
                // Without a parent the variable is listed only under the Objects folder and gets
                // no back reference.
                AddressSpaceTable[new NodeId(UAConst.ObjectsFolder)].References.Add(new ReferenceNode(new NodeId(UAConst.Organizes), newVariable.Id, false));
            }

            AddressSpaceTable.TryAdd(newVariable.Id, newVariable);
        }

        /// <summary>
        /// Produces the initial value for a variable of type T0. Scalars get the parsed default
        /// text or default(T0); arrays of one, two or three dimensions are allocated with default
        /// elements and ignore the default text; four or more dimensions, or a failed parse, yield
        /// null.
        /// </summary>
        private object SetOpcUaSourceRootEndNode<T0>(NodeVariable newVariable, List<uint> arrayDimensionList, string defaultValue = null)
        {
            if (arrayDimensionList == null)
            {
                // Strings skip parsing and keep the raw text, which is an empty string when the
                // tag has no default.
                if (typeof(T0) == typeof(string))
                {
                    return defaultValue;
                }
                if (string.IsNullOrEmpty(defaultValue))
                {
                    // No default text gives 0, false, or DateTime.MinValue depending on T0.
                    return default(T0);
                }
                else
                {
                    try
                    {
                        // Calls the static Parse(string) of T0 through reflection, so the current
                        // culture decides formats: "1.5" parses as 1.5 for double only where the
                        // decimal mark is a point. Parse errors reach the catch wrapped in
                        // TargetInvocationException.
                        return (T0)typeof(T0).GetMethod("Parse", new Type[] { typeof(string) }).Invoke(null, new object[] { defaultValue });
                    }
                    catch (Exception ex)
                    {
                        // After logging, control leaves the if chain and the method returns null.
                        m_logger.LogError(Consts.ErrorLoadDefaultValue + ex.Message);
                    }
                }
            }
            else if (arrayDimensionList.Count() == 1)
            {
                // Dimensions [5] give an array of five default elements, e.g. five zeros for
                // double.
                return new T0[arrayDimensionList[0]];
            }
            else if (arrayDimensionList.Count() == 2)
            {
                // Rectangular array: [3, 4] gives a 3 by 4 array of twelve default elements.
                return new T0[arrayDimensionList[0], arrayDimensionList[1]];
            }
            else if (arrayDimensionList.Count() == 3)
            {
                return new T0[arrayDimensionList[0], arrayDimensionList[1], arrayDimensionList[2]];
            }

            // Reached after a failed scalar parse or when more than three dimensions are listed.
            return null;
        }

        #endregion Creacao de configuracoes do opc ua do server

        #region Eventos Sessions
        /// <summary>
        /// No per-session state object is kept by this class; session tracking happens in the
        /// validate callbacks instead.
        /// </summary>
        public override object SessionCreate(SessionCreationInfo sessionInfo)
        {
            return null;
        }

        public override void SessionRelease(object session)
        {
        }

        /// <summary>
        /// Decides whether a user token may log in and, when an entry for the channel's endpoint
        /// exists, records the token type on it. A failed lookup is only logged, so authentication
        /// still runs with no entry to update. Anonymous tokens depend on a configuration value,
        /// username tokens on UserManager and the read-only check, and any other token type throws.
        /// </summary>
        public override bool SessionValidateClientUser(object session, object userIdentityToken)
        {
            OpcUaSession opcUaSession = null;
            try
            {
                // A session that is not an SLChannel throws InvalidCastException, which the catch
                // below logs.
                SLChannel chnl = (SLChannel)session;
                string endpoint = chnl?.Endpoint?.ToString();

                if (!string.IsNullOrEmpty(endpoint))
                {
                    // First entry with the same endpoint string; an OpcUaSessions list that is
                    // still null throws here and is handled by the catch.
                    opcUaSession = OpcUaSessions.Where(x => x.Endpoint == endpoint).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                m_logger.LogError(Consts.ErrorSessionCreate + ex.Message);
            }
            if (userIdentityToken is UserIdentityAnonymousToken)
            {
                // A new ConfigManager is created for every anonymous attempt; only a value equal
                // to the read-write constant allows anonymous access.
                var config = new ConfigManager();
                if (config.GetConfigValue(Consts.ServerAnonymousTag) == Consts.ReadWrite)
                {
                    if (opcUaSession != null)
                    {
                        opcUaSession.UserIdentityTokenType = UserIdentityTokenType.Anonymous;
                    }
                    return true;
                }

                m_logger?.LogError(Consts.ErrorUserNotAnonymousPermission);

                return false;
            }
            else if (userIdentityToken is UserIdentityUsernameToken)
            {
                // Username tokens: the password bytes are decoded as UTF-8 text before being
                // compared or passed to UserManager.
                UserIdentityUsernameToken usernameToken = (UserIdentityUsernameToken)userIdentityToken;
                var username = usernameToken.Username;
                var password = new UTF8Encoding().GetString(usernameToken.PasswordHash);

                if (username == Consts.ServerRootUsername && password == Consts.ServerRootPassword)
                {
                    if (opcUaSession != null)
                    {
                        opcUaSession.UserIdentityTokenType = UserIdentityTokenType.UserNameIdentityToken;
                    }
                    return true;
                }

                // Credentials must first pass UserManager validation; a mismatch refuses the
                // login.
                var userManager = new UserManager();
                if (!userManager.Validate(new User() { Name = username, Password = password }))
                {
                    m_logger?.LogError(username + Consts.ErrorUserNameOrPasswordNoMatch);
                    return false;
                }
                // Valid users flagged as read-only are refused outright, not given a read-only
                // session.
                if (userManager.IsOnlyRead(username))
                {
                    m_logger?.LogError(username + Consts.ErrorUserOnlyRead);
                    return false;
                }
                if (opcUaSession != null)
                {
                    opcUaSession.UserIdentityTokenType = UserIdentityTokenType.UserNameIdentityToken;
                }
                return true;
            }
            // Any other token type reaches here, and the exception leaves the method without a
            // true or false result.
            throw new Exception(Consts.ErrorUserNoPermission);
        }

        /// <summary>
        /// Returns a copy of the stored description. When it has no discovery URLs and the request
        /// gives a non-empty URL, that URL becomes the single discovery URL; an empty hint leaves
        /// the list null. Stored URLs, once present, always win over the hint.
        /// </summary>
        private ApplicationDescription CopyApplicationDescriptionWithUpdatedUrls(string discoveryUrl)
        {
            String[] discoveryUrls = m_applicationDescription.DiscoveryUrls;

            if (discoveryUrls == null && !string.IsNullOrEmpty(discoveryUrl))
            {
                discoveryUrls = new String[] { discoveryUrl };
            }

            // A new object each call, so requests never modify m_applicationDescription.
            return new ApplicationDescription(m_applicationDescription.ApplicationUri,
                m_applicationDescription.ProductUri,
                m_applicationDescription.ApplicationName,
                m_applicationDescription.Type,
                m_applicationDescription.GatewayServerUri,
                m_applicationDescription.DiscoveryProfileUri,
                discoveryUrls);
        }

        /// <summary>
        /// Registers or refreshes the client in OpcUaSessions by endpoint string and returns true
        /// in every case, including when the cast or bookkeeping throws. A second client reporting
        /// the same endpoint string updates the existing entry instead of adding one.
        /// </summary>
        public override bool SessionValidateClientApplication(object session, ApplicationDescription clientApplicationDescription, byte[] clientCertificate, string sessionName)
        {
            try
            {
                SLChannel chnl = (SLChannel)session;
                // Created lazily on first use; until then the sweep and the other lookups see
                // null.
                if (OpcUaSessions == null) {
                    OpcUaSessions = new List<OpcUaSession>();
                }
                string endpoint = chnl?.Endpoint?.ToString();

                if (!string.IsNullOrEmpty(endpoint))
                {
                    lock (CntrlLck)
                    {
                        var userOpc = OpcUaSessions.Where(x => x.Endpoint == endpoint).FirstOrDefault();

                        if (userOpc == null)
                        {
                            // SessionId is taken only when the entry is first created; later calls
                            // for the same endpoint keep the original channel id.
                            OpcUaSessions.Add(new OpcUaSession
                            { Endpoint = endpoint,
                                SessionName = sessionName,
                                SessionId = chnl?.ChannelID,
                                LastContactTime = DateTime.Now
                            });
                        }
                        else
                        {
                            userOpc.Endpoint = endpoint;
                            // A null session name keeps the name already stored.
                            if (sessionName != null)
                            {
                                userOpc.SessionName = sessionName;
                            }
                            // Within this class, this is the only place LastContactTime is
                            // refreshed, which is what keeps the sweep from removing the entry.
                            userOpc.LastContactTime = DateTime.Now;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger?.LogError(Consts.ErrorSessionValidate + ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Chama quando cliente faz logoff
        /// </summary>
        public override void SessionCloseClient(SLChannel channel)
        {
            // Drops the entry whose endpoint matches the closing channel; with no match nothing
            // changes, and a null list makes Where throw, which is logged.
            try
            {
                string endpoint = channel?.Endpoint?.ToString();

                if (!string.IsNullOrEmpty(endpoint))
                {
                    lock (CntrlLck)
                    {
                        var userOpc = OpcUaSessions.Where(x => x.Endpoint == endpoint).FirstOrDefault();

                        if (userOpc != null)
                        {
                            OpcUaSessions.Remove(userOpc);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger?.LogError(Consts.ErrorSessionClose + ex.Message);
            }
        }

        #endregion Eventos Sessions

        #region Endpoints

        /// <summary>
        /// Every endpoint shares the request's URL, the DER certificate and one description copy.
        /// The set is one endpoint without security, five signed ones and five signed-and-encrypted
        /// ones, each pair using the same entry of the security policy table. Each offers an
        /// anonymous and a username token policy.
        /// </summary>
        public override IList<EndpointDescription> GetEndpointDescriptions(string endpointUrlHint)
        {
            // X509ContentType.Cert exports only the public certificate, never the private key.
            byte[] certificateRaw = ApplicationCertificate.Export(X509ContentType.Cert);

            ApplicationDescription endpointApplicationDescription = CopyApplicationDescriptionWithUpdatedUrls(endpointUrlHint);

            //Endpoints de acordo com os tipos de segurança
            EndpointDescription ep1 = new EndpointDescription(endpointUrlHint, endpointApplicationDescription, certificateRaw,
                MessageSecurityMode.None, Types.SLSecurityPolicyUris[1],
                new UserTokenPolicy[]
                {
                new UserTokenPolicy(Consts.ServerAnonymousUsername, UserTokenType.Anonymous, null, null, Types.SLSecurityPolicyUris[1]),
                new UserTokenPolicy(Consts.ServerRootUsername, UserTokenType.UserName, null, null, Types.SLSecurityPolicyUris[4])
                }, Consts.UriApplicationDescription, 0);

            // ep2 to ep6 sign only and ep7 to ep11 repeat the same policy indexes with encryption;
            // the username policy uses index 4 unless the endpoint's own index is 5 or 6, where it
            // follows the endpoint.
            EndpointDescription ep2 = new EndpointDescription(endpointUrlHint, endpointApplicationDescription, certificateRaw,
                MessageSecurityMode.Sign, Types.SLSecurityPolicyUris[3],
                new UserTokenPolicy[]
                {
                new UserTokenPolicy(Consts.ServerAnonymousUsername, UserTokenType.Anonymous, null, null, Types.SLSecurityPolicyUris[1]),
                new UserTokenPolicy(Consts.ServerRootUsername, UserTokenType.UserName, null, null, Types.SLSecurityPolicyUris[4])
                }, Consts.UriApplicationDescription, 0);

            EndpointDescription ep3 = new EndpointDescription(endpointUrlHint, endpointApplicationDescription, certificateRaw, MessageSecurityMode.Sign, Types.SLSecurityPolicyUris[2],
                new UserTokenPolicy[]
                {
                new UserTokenPolicy(Consts.ServerAnonymousUsername, UserTokenType.Anonymous, null, null, Types.SLSecurityPolicyUris[1]),
                new UserTokenPolicy(Consts.ServerRootUsername, UserTokenType.UserName, null, null, Types.SLSecurityPolicyUris[4])
                }, Consts.UriApplicationDescription, 0);

            EndpointDescription ep4 = new EndpointDescription(endpointUrlHint, endpointApplicationDescription, certificateRaw, MessageSecurityMode.Sign, Types.SLSecurityPolicyUris[4],
                new UserTokenPolicy[]
                {
                new UserTokenPolicy(Consts.ServerAnonymousUsername, UserTokenType.Anonymous, null, null, Types.SLSecurityPolicyUris[1]),
                new UserTokenPolicy(Consts.ServerRootUsername, UserTokenType.UserName, null, null, Types.SLSecurityPolicyUris[4])
                }, Consts.UriApplicationDescription, 0);

            EndpointDescription ep5 = new EndpointDescription(endpointUrlHint, endpointApplicationDescription, certificateRaw, MessageSecurityMode.Sign, Types.SLSecurityPolicyUris[5],
                new UserTokenPolicy[]
                {
                new UserTokenPolicy(Consts.ServerAnonymousUsername, UserTokenType.Anonymous, null, null, Types.SLSecurityPolicyUris[1]),
                new UserTokenPolicy(Consts.ServerRootUsername, UserTokenType.UserName, null, null, Types.SLSecurityPolicyUris[5])
                }, Consts.UriApplicationDescription, 0);

            EndpointDescription ep6 = new EndpointDescription(endpointUrlHint, endpointApplicationDescription, certificateRaw, MessageSecurityMode.Sign, Types.SLSecurityPolicyUris[6],
                new UserTokenPolicy[]
                {
                new UserTokenPolicy(Consts.ServerAnonymousUsername, UserTokenType.Anonymous, null, null, Types.SLSecurityPolicyUris[1]),
                new UserTokenPolicy(Consts.ServerRootUsername, UserTokenType.UserName, null, null, Types.SLSecurityPolicyUris[6])
                }, Consts.UriApplicationDescription, 0);

            EndpointDescription ep7 = new EndpointDescription(endpointUrlHint, endpointApplicationDescription, certificateRaw, MessageSecurityMode.SignAndEncrypt, Types.SLSecurityPolicyUris[3],
                new UserTokenPolicy[]
                {
                new UserTokenPolicy(Consts.ServerAnonymousUsername, UserTokenType.Anonymous, null, null, Types.SLSecurityPolicyUris[1]),
                new UserTokenPolicy(Consts.ServerRootUsername, UserTokenType.UserName, null, null, Types.SLSecurityPolicyUris[4])
                }, Consts.UriApplicationDescription, 0);

            EndpointDescription ep8 = new EndpointDescription(endpointUrlHint, endpointApplicationDescription, certificateRaw, MessageSecurityMode.SignAndEncrypt, Types.SLSecurityPolicyUris[2],
                new UserTokenPolicy[]
                {
                new UserTokenPolicy(Consts.ServerAnonymousUsername, UserTokenType.Anonymous, null, null, Types.SLSecurityPolicyUris[1]),
                new UserTokenPolicy(Consts.ServerRootUsername, UserTokenType.UserName, null, null, Types.SLSecurityPolicyUris[4])
                }, Consts.UriApplicationDescription, 0);

            EndpointDescription ep9 = new EndpointDescription(endpointUrlHint, endpointApplicationDescription, certificateRaw, MessageSecurityMode.SignAndEncrypt, Types.SLSecurityPolicyUris[4],
                new UserTokenPolicy[]
                {
                new UserTokenPolicy(Consts.ServerAnonymousUsername, UserTokenType.Anonymous, null, null, Types.SLSecurityPolicyUris[1]),
                new UserTokenPolicy(Consts.ServerRootUsername, UserTokenType.UserName, null, null, Types.SLSecurityPolicyUris[4])
                }, Consts.UriApplicationDescription, 0);

            EndpointDescription ep10 = new EndpointDescription(endpointUrlHint, endpointApplicationDescription, certificateRaw, MessageSecurityMode.SignAndEncrypt, Types.SLSecurityPolicyUris[5],
                new UserTokenPolicy[]
                {
                new UserTokenPolicy(Consts.ServerAnonymousUsername, UserTokenType.Anonymous, null, null, Types.SLSecurityPolicyUris[1]),
                new UserTokenPolicy(Consts.ServerRootUsername, UserTokenType.UserName, null, null, Types.SLSecurityPolicyUris[5])
                }, Consts.UriApplicationDescription, 0);

            EndpointDescription ep11 = new EndpointDescription(endpointUrlHint, endpointApplicationDescription, certificateRaw, MessageSecurityMode.SignAndEncrypt, Types.SLSecurityPolicyUris[6],
                new UserTokenPolicy[]
                {
                new UserTokenPolicy(Consts.ServerAnonymousUsername, UserTokenType.Anonymous, null, null, Types.SLSecurityPolicyUris[1]),
                new UserTokenPolicy(Consts.ServerRootUsername, UserTokenType.UserName, null, null, Types.SLSecurityPolicyUris[6])
                }, Consts.UriApplicationDescription, 0);

            // Returned order: the unsecured endpoint first, then policy indexes 6, 5, 4, 2 and 3,
            // each as sign then sign-and-encrypt.
            return new EndpointDescription[]
            {
                ep1,
                ep6,
                ep11,
                ep5,
                ep10,
                ep4,
                ep9, ep3, ep8, ep2, ep7
            };
        }

        /// <summary>
        /// Same URL substitution as the endpoint descriptions use.
        /// </summary>
        public override ApplicationDescription GetApplicationDescription(string endpointUrlHint)
        {
           return CopyApplicationDescriptionWithUpdatedUrls(endpointUrlHint);
        }
        #endregion Endpoints

        /// <summary>
        /// Reads are answered entirely by the base class.
        /// </summary>
        protected override DataValue HandleReadRequestInternal(NodeId id)
        {
            return base.HandleReadRequestInternal(id);
        }

        /// <summary>
        /// Historico de valores
        /// </summary>
        public override uint HandleHistoryReadRequest(object session, object readDetails, HistoryReadValueId id, ContinuationPointHistory continuationPoint, List<DataValue> results, ref int? offsetContinueFit)
        {
            // Data history is refused for every node and every request.
            return StatusCodes.BadHistoryOperationUnsupported;
        }

        /// <summary>
        /// For ReadEventDetails, produces five synthetic events no matter which node or end time is
        /// asked for: StartTime T gives events at T, T+1min up to T+4min. Each is filtered through
        /// the request's select clauses, and ids run from nextEventId to nextEventId+4. Other
        /// detail types are refused.
        /// </summary>
        public override uint HandleHistoryEventReadRequest(object session, object readDetails, HistoryReadValueId id, ContinuationPointHistory continuationPoint, List<object[]> results)
        {
            if (readDetails is ReadEventDetails)
            {
                ReadEventDetails events = readDetails as ReadEventDetails;
                DateTime timestamp = events.StartTime;

                for (int ii = 0; ii < 5; ii++)
                {
                    var eventFields = CreateNewEvent(timestamp);

                    // MatchFilterClauses returns only the fields named in the select clauses, in
                    // their order, so the field list built by CreateNewEvent decides which clauses
                    // find a value.
                    results.Add(NetDispatcher.MatchFilterClauses(events.SelectClauses, eventFields));
                    timestamp = timestamp.AddMinutes(1);
                    // Raised after each event so the next event, here or in a later request, gets
                    // a new id.
                    nextEventId++;
                }
                return StatusCodes.Good;
            }
            return StatusCodes.BadHistoryOperationUnsupported;
        }
        #region Geracao de Eventos Alarmes

        /// <summary>
        /// Builds one alarm event as fields keyed by browse-name paths, the form select clauses are
        /// matched against. The event id is nextEventId as it is at call time; the caller advances
        /// the counter.
        /// </summary>
        private EventNotification CreateNewEvent(DateTime timestamp)
        {
            return new EventNotification(new EventNotification.Field[]
            {
                // Event Id
                new EventNotification.Field
                {
                    Operand = new SimpleAttributeOperand(new QualifiedName[] { new QualifiedName(Opc.Ua.BrowseNames.EventId) }),
                    Value = nextEventId
                },

                // Event Type
                new EventNotification.Field
                {
                    Operand = new SimpleAttributeOperand(new QualifiedName[] { new QualifiedName(Opc.Ua.BrowseNames.EventType) }),
                    Value = new NodeId(UAConst.ExclusiveLevelAlarmType)
                },

                // Message
                new EventNotification.Field
                {
                    Operand = new SimpleAttributeOperand(new QualifiedName[] { new QualifiedName(Opc.Ua.BrowseNames.Message) }),
                    Value = Consts.ExclusiveLevelAlarmMessage
                },

                // Time
                new EventNotification.Field
                {
                    Operand = new SimpleAttributeOperand(new QualifiedName[] { new QualifiedName(Opc.Ua.BrowseNames.Time) }),
                    Value = timestamp
                },

                // Severity
                new EventNotification.Field
                {
                    Operand = new SimpleAttributeOperand(new QualifiedName[] { new QualifiedName(Opc.Ua.BrowseNames.Severity) }),
                    Value = new LocalizedText(Consts.ExclusiveLevelAlarmSeverity)
                },

                // LocalTime
                new EventNotification.Field
                {
                    Operand = new SimpleAttributeOperand(new QualifiedName[] { new QualifiedName(Opc.Ua.BrowseNames.LocalTime) }),
                    Value = (ushort)( rnd.Next() % 1000 )
                },

                // ConditionClassName
                new EventNotification.Field
                {
                    Operand = new SimpleAttributeOperand(new QualifiedName[] { new QualifiedName(Opc.Ua.BrowseNames.ConditionClassName) }),
                    Value = new LocalizedText(Consts.ExclusiveLevelAlarmClassName)
                },

                // ConditionClassId
                new EventNotification.Field
                {
                    Operand = new SimpleAttributeOperand(new QualifiedName[] { new QualifiedName(Opc.Ua.BrowseNames.ConditionClassName), new QualifiedName(Opc.Ua.BrowseNames.EventId) }),
                    Value = true
                },

                // ConditionName
                new EventNotification.Field
                {
                    Operand = new SimpleAttributeOperand(new QualifiedName[] { new QualifiedName(Opc.Ua.BrowseNames.ConditionClassName), new QualifiedName(Opc.Ua.BrowseNames.ConditionName) }),
                    Value = new LocalizedText(Consts.ExclusiveLevelAlarmConditionName)
                },

                // SourceName
                new EventNotification.Field
                {
                    Operand = new SimpleAttributeOperand(new QualifiedName[] { new QualifiedName(Opc.Ua.BrowseNames.SourceName) }),
                    Value = new LocalizedText(Consts.ExclusiveLevelAlarmSourceName)
                },

                // SourceName
                new EventNotification.Field
                {
                    Operand = new SimpleAttributeOperand(new QualifiedName[] { new QualifiedName(Opc.Ua.BrowseNames.SourceName), new QualifiedName(Opc.Ua.BrowseNames.EventId) }),
                    Value = true
                },

                // Active State
                new EventNotification.Field
                {
                    Operand = new SimpleAttributeOperand(new QualifiedName[] { new QualifiedName("ActiveState") }),
                    Value = true
                },

                new EventNotification.Field
                {
                    Operand = new SimpleAttributeOperand(new QualifiedName[] { new QualifiedName("EffectiveDisplayName") }),
                    Value = Consts.ExclusiveLevelAlarmActiveActive
                },

                new EventNotification.Field
                {
                    Operand = new SimpleAttributeOperand(NodeId.Zero, new QualifiedName[] { new QualifiedName("EventSourceNode") }, NodeAttribute.NodeId, null),
                    Value = NodeId.Zero
                },
            });
        }

        /// <summary>
        /// Advances rowCount and nextEventId by one each, so the next history read starts from a
        /// higher event id; the timestamp here is UTC.
        /// </summary>
        public void PlayRow()
        {
            rowCount++;
            DateTime timeStamp = DateTime.UtcNow;

            CreateNewEvent(timeStamp);
            nextEventId++;
        }
        #endregion

        #region Creacao de certificado do server

        /// <summary>
        /// Cria certificados do server
        /// </summary>
        private void CreateOpcUaCertificate()
        {
            // Loads the certificate and its PEM private key from their paths; any failure, such as
            // a missing or unreadable file, falls through to the catch, which creates a new
            // self-signed pair and writes both files, so the next start loads them instead.
            try
            {
                //Carrega o certificado
                m_serverApplicationCertificate = new X509Certificate2(Consts.ServerCertificatePath);

                m_serverApplicationPrivateKey = RSA.Create();
                m_serverApplicationPrivateKey.KeySize = 2048;
                //Pega a chave privada para ser usada no servidor
                RSAParameters serverParams = UASecurity.ImportRSAPrivateKey(File.ReadAllText(Consts.ServerKeyPath));
                // The imported parameters define the key that is used.
                m_serverApplicationPrivateKey.ImportParameters(serverParams);
            }
            catch
            {
                //Cria os certificados
                X500DistinguishedName subjectName = new X500DistinguishedName(Consts.SubjectName, X500DistinguishedNameFlags.UseSemicolons);
                // Puts the application URI into the subject alternative name so it matches the
                // ApplicationUri this server sends in its description.
                SubjectAlternativeNameBuilder subjectAlternativeNameBuilder = new SubjectAlternativeNameBuilder();
                subjectAlternativeNameBuilder.AddUri(new Uri(Consts.UriApplicationDescription));
                // The generated key is disposed when this block ends, so its parameters are copied
                // out before that and loaded into a separate RSA object.
                using (RSA rsa = RSA.Create(4096))
                {
                    //Cria solicitacao de certificado
                    CertificateRequest request = new CertificateRequest(
                        subjectName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

                    request.CertificateExtensions.Add(subjectAlternativeNameBuilder.Build());
                    // Marks the certificate as an end entity, not a certificate authority.
                    request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
                    request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
                    request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.NonRepudiation | X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment, false));
                    request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
                        new OidCollection
                        {
                                new Oid(Consts.OIDClientAuth),
                                new Oid(Consts.OIDServerAuth),
                                new Oid(Consts.OIDCodeSignatureKey),
                                new Oid(Consts.OIDKdcKeyAuthentication),
                                new Oid(Consts.OIDAnyExtendedKeyUsage),
                                new Oid(Consts.OIDClientAuth),
                                new Oid(Consts.OIDKdcKeyAuthentication)
                        }, true));
                    //Cria certificado
                    X509Certificate2 cert = request.CreateSelfSigned(new DateTimeOffset(DateTime.UtcNow.AddDays(-1)), new DateTimeOffset(DateTime.UtcNow.AddDays(3650)));

                    //Cria pfx para carregar no server de OPC
                    m_serverApplicationCertificate = new X509Certificate2(cert.Export(X509ContentType.Pfx, Consts.DefaultCertPassword), Consts.DefaultCertPassword, X509KeyStorageFlags.DefaultKeySet);

                    // Passing true includes the private parameters, needed both for the key file
                    // and for the server's own key object.
                    RSAParameters serverParams = rsa.ExportParameters(true);

                    //salva o certificado no disco
                    File.WriteAllText(Consts.ServerCertificatePath, UASecurity.ExportPEM(m_serverApplicationCertificate));
                    //Salva a chave privada para ser usada no servidor
                    File.WriteAllText(Consts.ServerKeyPath, UASecurity.ExportRSAPrivateKey(serverParams));

                    // A new RSA object independent of the disposed one, holding the same 4096-bit
                    // key.
                    m_serverApplicationPrivateKey = RSA.Create();
                    m_serverApplicationPrivateKey.KeySize = 2048;
                    m_serverApplicationPrivateKey.ImportParameters(serverParams);
                }
            }
        }
        #endregion Creacao de certificado do server
    }
}
