/*
 * Keeps the OPC server's node tree in memory for editing and mirrors it to an XML file.
 * LoadNodeXml reads the file into Nodes as a single root NodeClass with nested ObjectClass folders
 * and Element leaves, and the private SaveNode overload writes the whole tree back under a fresh
 * root element. The add commands put a new node into CurrentNode and remember the parent, while
 * EditNode snapshots the selected node's fields for Cancel. SaveNode validates the node, attaches
 * a new node to the remembered parent and rewrites the file. DeleteNode asks for confirmation,
 * removes the node by hash code and also rewrites the file.
 */
using Microsoft.Extensions.Logging;
using OpcUaGateway.Common;
using OpcUaGateway.Entity;
using OpcUaGateway.Manager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using Wpf.Ui;
using Wpf.Ui.Controls;
using Wpf.Ui.Extensions;

namespace OpcUaGateway.ViewModel
{
    public class NodeManageViewModel : ViewModelBase
    {
        private SnackbarService m_snackbarService;
        readonly Logger m_log;
        public NodeManageViewModel(Logger _log)
        {
            m_log = _log;
            // The snackbar comes from the service locator, so messages go to the shared instance.
            m_snackbarService = CommonServiceLocator.ServiceLocator.Current.GetInstance<SnackbarService>();
            // Sets the field directly rather than through the ModbusItems setter. ModbusViewModel
            // later replaces the list through that setter after each Modbus save.
            m_modbusItems = GetEnabledModbuses();
        }

        private ObservableCollection<NodeClass> m_nodes;
        public ObservableCollection<NodeClass> Nodes { get => m_nodes; set => SetProperty(ref m_nodes, value); }

        /// <summary>
        /// Replaces Nodes with a tree read from the file. If the root element's name differs from
        /// the expected one, nothing is loaded and Nodes keeps its old value.
        /// </summary>
        public void LoadNodeXml()
        {
            XElement xml = XElement.Load(Resource.opcServerNodeXml);
            if (xml.Name != Resource.opcXmlNodeRootName)
            {
                return;
            }

            NodeClass nodeClass = null;
            // nodeClass starts as null so that the first TopElement found becomes the root. If the
            // root element has no children, Nodes ends up holding a single null entry.
            LoadNodeXml(xml, ref nodeClass);
            Nodes = new ObservableCollection<NodeClass>() { nodeClass };
        }
        NodeClass m_currentNode;

        public NodeClass CurrentNode { get => m_currentNode; set => SetProperty(ref m_currentNode, value); }

        private bool m_isEdit = false;

        public bool IsEdit { get => m_isEdit; set => SetProperty(ref m_isEdit, value); }

        private ObservableCollection<ModbusInfo> m_modbusItems = new ObservableCollection<ModbusInfo>();

        public ObservableCollection<ModbusInfo> ModbusItems
        {
            get => m_modbusItems;
            set => SetProperty(ref m_modbusItems, value);
        }

        /// <summary>
        /// Queries ModbusManager on each call and copies the result into a new
        /// ObservableCollection, so each caller gets a list that no one else holds.
        /// </summary>
        public ObservableCollection<ModbusInfo> GetEnabledModbuses()
        {
            ModbusManager modbusManager = new ModbusManager();
            // ToArray never returns null, so the null check below always passes.
            ModbusInfo[] modbusInfos = modbusManager.GetEnabledModbuses().ToArray();
            ObservableCollection<ModbusInfo> modbusItems = new ObservableCollection<ModbusInfo>();
            if (modbusInfos != null)
            {
                foreach (var item in modbusInfos)
                {
                    modbusItems.Add(item);
                }
            }
            return modbusItems;
        }

        /// <summary>
        /// A new array of localized register type names is built on each read.
        /// </summary>
        public string[] ModbusRegisterTypeItems => new string[]
        {
            Resource.HoldingRegister,
            Resource.Coil,
            Resource.DiscreteInput,
            Resource.InputRegister,
        };

        public ICommand SaveNodeCommand
        {
            get
            {
                return new AnotherCommandImplementation(SaveNode);
            }
        }

        /// <summary>
        /// Writes node and all its descendants as children of xElement, choosing the tag by runtime
        /// type. An Element becomes an Element tag with its attributes, an ObjectClass becomes a
        /// Folder, and any other non-null NodeClass becomes a TopElement. The Element test comes
        /// first, so leaves never reach the recursive branches. A null node writes nothing.
        /// </summary>
        void SaveNode(NodeClass node, XElement xElement)
        {
            //默认的xElement是需要创建的节点
            if (node is Element)
            {
                Element element = node as Element; //如果添加的是叶子节点
                XElement nowElement = new XElement(XName.Get("Element"));
                nowElement.SetAttributeValue("Name", element.Name);
                // XElement.SetAttributeValue removes the attribute when given null. Description
                // and Writable therefore fall back to an empty string so the attribute stays
                // present, while the other Element attributes are left out when null.
                nowElement.SetAttributeValue("Description", element.Description == null ? "" : element.Description);
                nowElement.SetAttributeValue("DataType", element.DataType);
                nowElement.SetAttributeValue("Writable", element.Writable == null ? "" : element.Writable);
                nowElement.SetAttributeValue("Array", element.Array);
                nowElement.SetAttributeValue("DefaultValue", element.DefaultValue);
                nowElement.SetAttributeValue("ModbusId", element.ModbusId);
                nowElement.SetAttributeValue("ModbusRegisterType", element.ModbusRegisterType);
                nowElement.SetAttributeValue("ModbusAddress", element.ModbusAddress);
                nowElement.SetAttributeValue("StringLen", element.StringLength);
                xElement.Add(nowElement);
                return;
            }

            if (node is ObjectClass)
            {
                XElement nowElement = new XElement(XName.Get("Folder"));
                nowElement.SetAttributeValue("Name", node.Name);
                // A missing description is written as the literal "Refreable" rather than left
                // out.
                nowElement.SetAttributeValue("Description", node.Description == null ? "Refreable" : node.Description);
                xElement.Add(nowElement);
                if (node != null && node.NodeList != null)
                {
                    foreach (var item in node.NodeList)
                    {
                        SaveNode(item, nowElement);
                    }
                }
            }
            else
            {
                if (node != null)
                {
                    XElement nowElement = new XElement(XName.Get("TopElement"));
                    nowElement.SetAttributeValue("Name", node.Name);
                    nowElement.SetAttributeValue("Description", node.Description == null ? "Refreable" : node.Description);
                    xElement.Add(nowElement);
                    if (node != null && node.NodeList != null)
                    {
                        foreach (var item in node.NodeList)
                        {
                            SaveNode(item, nowElement);
                        }
                    }
                }
            }
        }

        public ICommand CancelUpdateCommand
        {
            get
            {
                return new AnotherCommandImplementation(Cancel);
            }
        }
        public ICommand SelectedNodeCommand
        {
            get
            {
                return new AnotherCommandImplementation(SelectedNode);
            }
        }
        NodeClass m_parentNode;
        NodeClass m_nodeClassOld;
        public ICommand AddNodeClassCommand
        {
            get
            {
                return new AnotherCommandImplementation(AddNodeClass);
            }
        }

        bool m_isNewNode = false;

        public bool IsNewNode
        {
            get => m_isNewNode;
            set
            {
                SetProperty(ref m_isNewNode, value);
            }
        }

        public ICommand AddObjectClassCommand
        {
            get
            {
                return new AnotherCommandImplementation(AddObjectClass);
            }
        }

        public ICommand AddElementCommand
        {
            get
            {
                return new AnotherCommandImplementation(AddElement);
            }
        }


        public ICommand EditNodeCommand
        {
            get
            {
                return new AnotherCommandImplementation(EditNode);
            }
        }

        public ICommand DeleteNodeCommand
        {
            get
            {
                return new AnotherCommandImplementation(DeleteNode);
            }
        }

        /// <summary>
        /// Finds a node by hash code and removes it from its parent's list. Only the first match in a
        /// list is removed, and leaves are not descended into.
        /// </summary>
        private void RemoveChildNode(NodeClass node, int tag)
        {
            // The search is depth first. The return right after Remove is required because
            // changing NodeList while the foreach runs would make the next loop step throw. After
            // a recursive call returns, the remaining siblings are still visited, so each list
            // searched can lose one match.
            if (node != null && node.NodeList != null)
            {
                foreach (var item in node.NodeList)
                {
                    if (item.GetHashCode() == tag)
                    {
                        node.NodeList.Remove(item);
                        return;
                    }
                    if (!(item is Element))
                    {
                        RemoveChildNode(item, tag);
                    }
                }
            }
        }

        /// <summary>
        /// Fills nodeClass from the children of xml. When nodeClass is null, the first TopElement
        /// becomes the root; any later TopElement, whether beside it or nested, becomes a plain
        /// NodeClass child of the current node. Folder and Element children dereference nodeClass,
        /// so they must come after a TopElement has set it.
        /// </summary>
        private void LoadNodeXml(XElement xml, ref NodeClass nodeClass)
        {
            foreach (var item in xml.Elements())
            {
                if (item.Name == "TopElement")
                {
                    if (nodeClass == null)
                    {
                        nodeClass = new NodeClass();
                        nodeClass.LoadByXmlElement(item);
                        // Recursing with the root itself by ref puts the root TopElement's own
                        // children into the root's NodeList.
                        LoadNodeXml(item, ref nodeClass);
                    }
                    else
                    {
                        NodeClass childNode = new NodeClass();
                        childNode.LoadByXmlElement(item);
                        if (nodeClass.NodeList == null)
                        {
                            nodeClass.NodeList = new ObservableCollection<NodeClass>();
                        }
                        nodeClass.NodeList.Add(childNode);
                        // childNode is typed NodeClass, so this same overload reads its body.
                        LoadNodeXml(item, ref childNode);
                    }
                }
                else if (item.Name == "Folder")
                {
                    ObjectClass objectClass = new ObjectClass();
                    objectClass.LoadByXmlElement(item);
                    if (nodeClass.NodeList == null)
                    {
                        nodeClass.NodeList = new ObservableCollection<NodeClass>();
                    }
                    nodeClass.NodeList.Add(objectClass);
                    // objectClass is declared as ObjectClass, and a ref argument must match the
                    // parameter type exactly, so this call goes to the folder overload.
                    LoadNodeXml(item, ref objectClass);
                }
                else if (item.Name == "Element")
                {
                    Element element = new Element();
                    element.LoadByXmlElement(item);
                    if (nodeClass.NodeList == null)
                    {
                        nodeClass.NodeList = new ObservableCollection<NodeClass>();
                    }
                    nodeClass.NodeList.Add(element);
                }
            }
        }

        /// <summary>
        /// The overload for Folder bodies accepts Folder and Element children. A nested TopElement,
        /// which the server and the gateway take as a folder, is loaded as a Folder.
        /// </summary>
        private void LoadNodeXml(XElement xml, ref ObjectClass objectClass)
        {
            foreach (var item in xml.Elements())
            {
                // A TopElement inside a folder becomes an ObjectClass, so the next time SaveNode
                // writes the tree it comes out as a Folder. Unknown tag names are skipped in both
                // overloads.
                if (item.Name == "Folder" || item.Name == "TopElement")
                {
                    ObjectClass childFolder = new ObjectClass();
                    childFolder.LoadByXmlElement(item);
                    if (objectClass.NodeList == null)
                    {
                        objectClass.NodeList = new ObservableCollection<NodeClass>();
                    }
                    objectClass.NodeList.Add(childFolder);
                    LoadNodeXml(item, ref childFolder);
                }
                else if (item.Name == "Element")
                {
                    Element element = new Element();
                    element.LoadByXmlElement(item);
                    if (objectClass.NodeList == null)
                    {
                        objectClass.NodeList = new ObservableCollection<NodeClass>();
                    }
                    objectClass.NodeList.Add(element);

                }
            }
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure. Every node needs a name, and a
        /// node tied to a Modbus entry with DataType "String" needs a positive StringLength. An
        /// Element also needs DataType and Array. For example, an Element with ModbusId 3, DataType
        /// "String" and StringLength 0 stops at the second check with NodeWarning1.
        /// </summary>
        private void SaveNode(object obj)
        {
            if (CurrentNode != null && string.IsNullOrEmpty(CurrentNode.Name))
            {
                m_snackbarService.Show(Resource.Warning, Resource.NodeWarning, ControlAppearance.Danger, TimeSpan.FromSeconds(5));
                return;
            }
            if (CurrentNode != null && CurrentNode.ModbusId > 0 && CurrentNode.DataType == "String" && CurrentNode.StringLength <= 0)
            {
                m_snackbarService.Show(Resource.Warning, Resource.NodeWarning1, ControlAppearance.Danger, TimeSpan.FromSeconds(5));
                return;
            }
            if (CurrentNode != null)
            {
                if (CurrentNode is Element)
                {
                    Element element = CurrentNode as Element; //如果添加的是叶子节点
                    if (string.IsNullOrEmpty(element.DataType))
                    {
                        m_snackbarService.Show(Resource.Warning, Resource.NodeWarning, ControlAppearance.Danger, TimeSpan.FromSeconds(5));
                        return;
                    }
                    if (string.IsNullOrEmpty(element.Array))
                    {
                        m_snackbarService.Show(Resource.Warning, Resource.NodeWarning1, ControlAppearance.Danger, TimeSpan.FromSeconds(5));
                        return;
                    }
                }
            }
            //如果是新建，这里再加上
            if (IsNewNode && !this.m_parentNode.NodeList.Contains(CurrentNode))
            {
                this.m_parentNode.NodeList.Add(CurrentNode);
            }
            // The whole tree is rebuilt under a fresh root and the file is overwritten. When Nodes
            // is empty, nothing is written and the flags stay set.
            if (Nodes != null)
            {
                if (Nodes.Count > 0)
                {
                    try
                    {
                        XElement ele = new XElement(XName.Get( Resource.opcXmlNodeRootName));
                        foreach (NodeClass node in Nodes)
                        {
                            SaveNode(node, ele);
                        }
                        ele.Save(Resource.opcServerNodeXml);
                    }
                    catch (Exception ex)
                    {
                        m_log.LogError($"节点保存失败：{ex.Message}");
                        m_snackbarService.Show(Resource.NodeWarning2, ex.Message, ControlAppearance.Danger, TimeSpan.FromSeconds(5));
                        return;
                    }
                    // The flags are cleared only after the file is written. On failure, the node
                    // stays attached in memory and the form stays in edit mode.
                    IsNewNode = false;
                    IsEdit = false;
                    m_snackbarService.Show(Resource.Success, Resource.NodeWarning3, ControlAppearance.Success, TimeSpan.FromSeconds(3));
                }
            }
        }

        /// <summary>
        /// Restores the fields from the snapshot EditNode took. A new node already attached to its
        /// parent stays there.
        /// </summary>
        private void Cancel(object obj)
        {
            // IsEdit is cleared even when there is no snapshot to restore. The snapshot is
            // whatever EditNode last stored.
            IsEdit = false;
            if (CurrentNode != null && m_nodeClassOld != null)
            {
                // All Element fields are copied back only when both the snapshot and the current
                // node are Element instances. Otherwise only Name and Description are restored.
                if (m_nodeClassOld is Element && CurrentNode is Element)
                {
                    Element node = CurrentNode as Element;
                    node.Name = m_nodeClassOld.Name;
                    node.StringLength = m_nodeClassOld.StringLength;
                    node.Description = m_nodeClassOld.Description;
                    node.IsSaveToDB = (m_nodeClassOld as Element).IsSaveToDB;
                    node.DataType = (m_nodeClassOld as Element).DataType;
                    node.Array = (m_nodeClassOld as Element).Array;
                    node.DefaultValue = (m_nodeClassOld as Element).DefaultValue;
                    node.Writable = (m_nodeClassOld as Element).Writable;
                    node.ModbusId = (m_nodeClassOld as Element).ModbusId;
                    node.ModbusRegisterType = (m_nodeClassOld as Element).ModbusRegisterType;
                    node.ModbusAddress = (m_nodeClassOld as Element).ModbusAddress;

                }
                else
                {
                    CurrentNode.Name = m_nodeClassOld.Name;
                    CurrentNode.Description = m_nodeClassOld.Description;
                }
            }
        }

        /// <summary>
        /// Clears the edit and new-node state, then makes obj the current node when it is any
        /// NodeClass. All three branches assign the same property, and any other value clears the
        /// selection.
        /// </summary>
        private void SelectedNode(object obj)
        {
            IsEdit = false;
            IsNewNode = false;
            if (obj is Element)
            {
                CurrentNode = (Element)obj;
                return;
            }
            else if (obj is ObjectClass)
            {
                CurrentNode = (ObjectClass)obj;
                return;
            }
            else if (obj is NodeClass)
            {
                CurrentNode = (NodeClass)obj;
                return;
            }
            CurrentNode = null;
        }

        /// <summary>
        /// Creates a plain NodeClass to go under the selection, which SaveNode writes as a
        /// TopElement. The parent's NodeList is created here because SaveNode adds to it without a
        /// null check.
        /// </summary>
        private void AddNodeClass(object obj)
        {
            //添加根节点类对象
            NodeClass nodeClass = new NodeClass();
            if (CurrentNode == null)
            {
                return;
            }
            if (CurrentNode.NodeList == null)
            {
                CurrentNode.NodeList = new ObservableCollection<NodeClass>();
            }
            m_parentNode = CurrentNode;
            CurrentNode = nodeClass;
            IsEdit = true;
            IsNewNode = true;
        }

        /// <summary>
        /// Follows the same flow as AddNodeClass with an ObjectClass, which is written as a Folder.
        /// </summary>
        private void AddObjectClass(object obj)
        {
            if (CurrentNode == null)
            {
                return;
            }
            ObjectClass objectClass = new ObjectClass();
            if (CurrentNode.NodeList == null)
            {
                CurrentNode.NodeList = new ObservableCollection<NodeClass>();
            }
            m_parentNode = CurrentNode;
            CurrentNode = objectClass;
            IsEdit = true;
            IsNewNode = true;
        }

        /// <summary>
        /// Follows the same flow with an Element leaf. Without a selection, nothing changes.
        /// </summary>
        private void AddElement(object obj)
        {
            Element element = new Element();
            if (CurrentNode == null)
            {
                return;
            }
            if (CurrentNode.NodeList == null)
            {
                CurrentNode.NodeList = new ObservableCollection<NodeClass>();
            }
            m_parentNode = CurrentNode;
            CurrentNode = element;
            IsEdit = true;
            IsNewNode = true;
        }

        /// <summary>
        /// Copies the selected node's editable fields into a new object of the same kind so that
        /// Cancel can copy them back; the live node is not replaced. IsEdit turns on even when
        /// nothing is selected, and in that case the snapshot is cleared.
        /// </summary>
        private void EditNode(object obj)
        {
            IsEdit = true;
            if (CurrentNode != null)
            {
                if (CurrentNode is Element)
                {
                    Element nowElement = CurrentNode as Element;
                    Element element = new Element();
                    element.Name = CurrentNode.Name;
                    element.Description = CurrentNode.Description;
                    element.Array = nowElement.Array;
                    element.DataType = nowElement.DataType;
                    element.DefaultValue = nowElement.DefaultValue;
                    element.IsSaveToDB = nowElement.IsSaveToDB;
                    element.Writable = nowElement.Writable;
                    element.ModbusId = nowElement.ModbusId;
                    element.ModbusRegisterType = nowElement.ModbusRegisterType;
                    element.ModbusAddress = nowElement.ModbusAddress;
                    element.StringLength = nowElement.StringLength;

                    m_nodeClassOld = element;
                }
                else if (CurrentNode is ObjectClass)
                {
                    ObjectClass nowObject = new ObjectClass();
                    nowObject.Name = CurrentNode.Name;
                    nowObject.Description = CurrentNode.Description;
                    m_nodeClassOld = nowObject;
                }
                else
                {
                    m_nodeClassOld = new NodeClass();
                    m_nodeClassOld.Name = CurrentNode.Name;
                    m_nodeClassOld.Description = CurrentNode.Description;
                }
            }
            else
            {
                m_nodeClassOld = null;
            }
        }

        /// <summary>
        /// The dialog shows obj as its content, but the deletion targets CurrentNode. The deletion
        /// and the file write sit inside a try block, so their failures become a logged error and a
        /// snackbar message.
        /// </summary>
        private async void DeleteNode(object obj)
        {
            ContentDialogService contentDialogService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ContentDialogService>();
            var result = await contentDialogService.ShowSimpleDialogAsync(
                new SimpleContentDialogCreateOptions()
                {
                    Title = Resource.DeleteNode,
                    Content = obj,
                    PrimaryButtonText = Resource.Ok,
                    CloseButtonText = Resource.Cancel
                });
            if (result == ContentDialogResult.Primary)
            {
                try
                {
                    // Nodes are matched by their GetHashCode value. Each root that does not match
                    // is searched with RemoveChildNode.
                    int tag = CurrentNode.GetHashCode(); //要删除的节点对象hash码
                    foreach (var item in this.Nodes)
                    {
                        if (item.GetHashCode() == tag)
                        {
                            // Removing a root ends the search; the file is rewritten below.
                            Nodes.Remove(item);
                            // break is required here: Remove changes Nodes, and continuing the
                            // foreach would throw.
                            break;
                        }
                        if (!(item is Element))
                        {
                            RemoveChildNode(item, tag);
                        }
                    }
                    // The file is rewritten even if no match was found.
                    CurrentNode = null;
                    XElement ele = new XElement(XName.Get(Resource.opcXmlNodeRootName));
                    foreach (NodeClass node in Nodes)
                    {
                        SaveNode(node, ele);
                    }
                    ele.Save(Resource.opcServerNodeXml);

                }
                catch (Exception ex)
                {
                    // Failures of the removal or the file write are logged and shown, and the
                    // success message is skipped.
                    m_log.LogError($"删除节点失败：{ex.Message}");
                    m_snackbarService.Show(Resource.DeleteNode, ex.Message, ControlAppearance.Danger, TimeSpan.FromSeconds(5));
                    return;
                }
                m_snackbarService.Show(Resource.Success, Resource.NodeWarning4, ControlAppearance.Success, TimeSpan.FromSeconds(3));
            }
        }
    }
}
