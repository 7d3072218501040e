/*
 * Two WPF value converters turn Modbus enum values into display strings and back for binding.
 * ModbusRegisterTypeConverter maps the four register types to Resource strings, and
 * HighLowBitStringIntConverter maps the endian type to one of two a.bs strings. Each ConvertBack
 * reverses its Convert by plain string equality.
 */
using OpcUaGateway.Entity;
using System;
using System.Globalization;
using System.Windows.Data;

namespace OpcUaGateway.Converter
{
    public class ModbusRegisterTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed ModbusRegisterType reaches the mapping. Null, any other type, or an
            // enum value outside the four named ones falls through to the a.bs.aov() result.
            if (value is ModbusRegisterType)
            {
                ModbusRegisterType v = (ModbusRegisterType)value;
                if (v == ModbusRegisterType.Coil)
                {
                    return Resource.Coil;
                }
                else if (v == ModbusRegisterType.HoldingRegister)
                {
                    return Resource.HoldingRegister;
                }
                else if (v == ModbusRegisterType.DiscreteInput)
                {
                    return Resource.DiscreteInput;
                }
                else if (v == ModbusRegisterType.InputRegister)
                {
                    return Resource.InputRegister;
                }
            }
            return a.bs.aov();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value makes this cast throw InvalidCastException.
            string v = (string)value;
            if (v == Resource.Coil)
            {
                return ModbusRegisterType.Coil;
            }
            else if (v == Resource.HoldingRegister)
            {
                return ModbusRegisterType.HoldingRegister;
            }
            else if (v == Resource.DiscreteInput)
            {
                return ModbusRegisterType.DiscreteInput;
            }
            else if (v == Resource.InputRegister)
            {
                return ModbusRegisterType.InputRegister;
            }
            // Any string matching none of the four comes back as HoldingRegister, so an unknown
            // display text is not rejected.
            return ModbusRegisterType.HoldingRegister;
        }
    }

    /// <summary>
    /// 高低位模式转换
    /// </summary>
    public class HighLowBitStringIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws for null or for any type other than ModbusEndianType. Every
            // value except BigEndian yields the a.bs.cir() string.
            if ((ModbusEndianType)value == ModbusEndianType.BigEndian)
            {
                return a.bs.ciq();
            }
            return a.bs.cir();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only an exact match with the a.bs.ciq() string gives BigEndian. Every other string,
            // null included, maps to LittleEndian.
            if ((string)value == a.bs.ciq())
            {
                return ModbusEndianType.BigEndian;
            }
            return ModbusEndianType.LittleEndian;
        }
    }
}
