/*
 * Describes one collected tag, read from and written to XML attributes, and holds its latest
 * value. Setting Value compares the new value with the old one, element by element for arrays, and
 * raises a notification only when it changes. DataJob names a handler type, which is created when
 * that attribute is set. Each notification clones the node and, on a thread-pool task, passes the
 * copy first to the data job and then to the single PropertyChanged listener.
 * OpcUaCommunicationClient fills Value from reads and from subscription callbacks, so those paths
 * drive the notifications.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Microsoft.Extensions.Logging;
using OpcUaGateway.Common;
using OpcUaGateway.Core;

namespace OpcUaGateway.SCADA;

[XmlRoot("Node")]
public class Node
{
    private readonly Logger _logger = new Logger(LogType.System);

    private string _dataJob;

    private string _name;
    [XmlIgnore] private object _value;

    [XmlAttribute("DataJob")]
    public string DataJob
    {
        get => _dataJob;
        set
        {
            _dataJob = value;

            // A null or empty name keeps any earlier DataJobEntity. A failure also keeps it,
            // because the assignment below happens only on success.
            if (!string.IsNullOrEmpty(_dataJob))
                try
                {
                    // Type.GetType returns null for a name it cannot resolve, and CreateInstance
                    // then throws; a type that does not implement IDataJob fails the cast. Both
                    // cases are caught and logged.
                    var dataJobType = Type.GetType(_dataJob);
                    DataJobEntity = (IDataJob)Activator.CreateInstance(dataJobType);
                }
                catch (Exception ex)
                {
                    _logger.LogError("数据回调处理实体类初始化失败！类型" + _dataJob + "：" + ex.Message);
                }
        }
    }

    [XmlAttribute] public string Description { get; set; }

    [XmlAttribute]
    public string Name
    {
        get => _name;
        set => _name = value;
    }

    [XmlAttribute] public int StringLength { get; set; }

    [XmlAttribute] public bool IsArrary { get; set; }

    [XmlAttribute] public int ArraryLength { get; set; }

    [XmlAttribute] public bool FirstNotTriggerEvent { get; set; }

    [XmlAttribute] public bool IsWritable { get; set; }

    [XmlAttribute] public CollectDataType CollectDataType { get; set; }

    [XmlIgnore] public bool IsCollectSuccess { get; set; }

    internal bool IsPushed;

    [XmlIgnore]
    public object Value
    {
        get => _value;
        set
        {
            // The first assignment to an unset value does no comparison. It notifies only if
            // FirstNotTriggerEvent is false and the value is non-null: a first read of 0 notifies
            // unless FirstNotTriggerEvent is set.
            if (_value == null)
            {
                _value = value;
                if (!FirstNotTriggerEvent && value != null) OnPropertyChanged(Name);
                return;
            }

            // Scalars compare with Equals, so 5 over a boxed 5 raises nothing, while 5 over 5.0
            // counts as a change because the boxed types differ.
            if (_value != null && !IsArrary)
            {
                if (!_value.Equals(value))
                {
                    _value = value;
                    OnPropertyChanged(Name);
                }
            }
            else if (_value != null && IsArrary && !StructuralComparisons.StructuralEqualityComparer
                         .Equals(_value, value))
            {
                // This runs only for arrays whose elements differ from the stored ones; a new
                // {1,2} over {1,2} is ignored.
                _value = value;
                OnPropertyChanged(Name);
            }
        }
    }

    [XmlAttribute] public DataType DataType { get; set; }

    [XmlAttribute] public ModbusRegisterType ModbusRegisterType { get; set; }

    //变量节点id

    [XmlAttribute] public NodeIdentifierType NodeIdentifierType { get; set; }

    [XmlAttribute] public string StringIdentifier { get; set; }

    [XmlAttribute] public int NumericIdentifier { get; set; }

    /// <summary>
    /// The copy leaves out DataJob and the listener. Setting its Value in the initializer therefore
    /// finds neither and returns at the early exit in OnPropertyChanged instead of recursing.
    /// </summary>
    private Node Clone()
    {
        return new Node
        {
            Name = Name,
            Value = Value,
            DataType = DataType,
            CollectDataType = CollectDataType,
            ModbusRegisterType = ModbusRegisterType,
            IsCollectSuccess = IsCollectSuccess,
            IsArrary = IsArrary,
            IsWritable = IsWritable,
            NodeIdentifierType = NodeIdentifierType,
            StringIdentifier = StringIdentifier,
            NumericIdentifier = NumericIdentifier,
            StringLength = StringLength,
            ArraryLength = ArraryLength,
            FirstNotTriggerEvent = FirstNotTriggerEvent,
            Description = Description
        };
    }

    protected void OnPropertyChanged(string propertyName = null)
    {
        // Handlers and listeners run on the thread pool, so two quick changes may reach them out
        // of order; each gets the copy taken at its own change.
        Node clone = DataJobEntity != null || _propertyChanged != null ? Clone() : null;
        // With no job and no listener there is nothing to notify, so no copy is made and no task
        // is started.
        if (clone == null) return;
        Task.Run(() =>
        {
            // The job always runs before the listener, on the same task.
            if (DataJobEntity != null)
            {
                DataJobEntity?.Handle(clone);
            }

            if (_propertyChanged != null)
            {
                // The sender is the clone, not this node, so the listener sees the value from this
                // change even if a later set has already replaced it.
                _propertyChanged(clone, new PropertyChangedEventArgs(propertyName));
            }
        });
    }

    #region INotifyPropertyChanged Members

    private PropertyChangedEventHandler _propertyChanged;

    public event PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            // Adding a handler replaces any existing one, so the event holds at most one listener
            // and the last subscriber wins.
            if (_propertyChanged != null) _propertyChanged = null;
            _propertyChanged += value;
        }
        remove
        {
            // Removing a handler that is not the current one leaves the current handler in place.
            if (_propertyChanged != null) _propertyChanged -= value;
        }
    }

    #endregion

    #region 数据规则定义

    /// <summary>
    /// Set only by the DataJob setter; when it is null, OnPropertyChanged skips the handler step.
    /// </summary>
    private IDataJob DataJobEntity;

    #endregion
}
