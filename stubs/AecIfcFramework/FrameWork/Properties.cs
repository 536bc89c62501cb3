// Stand-in for the IFC framework's properties and quantities (Autodesk.Aec.Ifc.FrameWork): typed
// values, single, bounded, list, enumerated and reference properties, the named property sets of
// an object, and element quantities.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.Aec.Ifc.FrameWork
{
    #region Values
    /// A typed value of a property: boolean, number or text.
    public class FwValue
    {
        /// How the value is written in IFC.
        public enum enumSimpleValue
        {
            LOGICAL, BOOLEAN, LABEL, IfcLabel = LABEL, TEXT, TYPE_TEXT, STRING, VALUE_TYPE_WITH_STRING, VALUE_TYPE_WITH_TEXT,
            INTEGER, REAL
        }

        /// The .NET kind of the value.
        public enum enumType { _BOOLEAN, _DOUBLE, ftReal = _DOUBLE, doubleValue = _DOUBLE, _INTEGER, _STRING, ftString = _STRING }

        /// A measure value of a given IFC value type.
        public class SingleValue
        {
            public enumValueType m_objvaluetype;
            public object[] m_objvalue;
        }

        private readonly object m_value;
        private readonly enumValueType m_valueType;

        public FwValue(enumSimpleValue kind, ref string value) { SimpleValueKind = kind; m_value = value; m_valueType = enumValueType._UNKNOWN; }
        public FwValue(enumSimpleValue kind, bool value) { SimpleValueKind = kind; m_value = value; m_valueType = enumValueType._IFCLOGICAL; }
        /// A logical is 0 (false), 1 (unknown) or 2 (true).
        public FwValue(enumSimpleValue kind, int value) { SimpleValueKind = kind; m_value = value; m_valueType = kind == enumSimpleValue.LOGICAL ? enumValueType._IFCLOGICAL : enumValueType._IFCINTEGER; }
        public FwValue(enumSimpleValue kind, double value) { SimpleValueKind = kind; m_value = value; m_valueType = enumValueType._IFCREAL; }

        /// The framework's own names ("_" and the IFC type) of the value types that the plug-in gives
        /// a measure value, as a value read from a file has them.
        private static readonly Dictionary<enumValueType, enumValueType> s_ifcTypes = new Dictionary<enumValueType, enumValueType>
        {
            { enumValueType.AreaMeasureValue, enumValueType._IFCAREAMEASURE }, { enumValueType.IfcMonetaryMeasureValue, enumValueType._IFCMONETARYMEASURE },
            { enumValueType.IfcNormalisedRatioMeasureValue, enumValueType._IFCNORMALISEDRATIOMEASURE }, { enumValueType.IfcVolumeMeasureValue, enumValueType._IFCVOLUMEMEASURE },
            { enumValueType.IfcInteger, enumValueType._IFCINTEGER }, { enumValueType.IfcReal, enumValueType._IFCREAL },
            { enumValueType.POSITIVE_LENGTH_MEASURE, enumValueType._IFCPOSITIVELENGTHMEASURE }, { enumValueType.COUNTERREAL, enumValueType._IFCPOSITIVERATIOMEASURE },
            { enumValueType.VOLUMERATIOREAL, enumValueType._IFCVOLUMEMEASURE }
        };

        public FwValue(SingleValue value)
        {
            if (!s_ifcTypes.TryGetValue(value.m_objvaluetype, out m_valueType))
                m_valueType = value.m_objvaluetype;
            m_value = value.m_objvalue != null && value.m_objvalue.Length > 0 ? value.m_objvalue[0] : null;
            SimpleValueKind = m_value is string ? enumSimpleValue.LABEL : enumSimpleValue.REAL;
        }

        public enumSimpleValue SimpleValueKind { get; private set; }
        public object Value { get { return m_value; } }

        public enumType DataType
        {
            get
            {
                if (m_value is bool) return enumType._BOOLEAN;
                if (m_value is int || m_value is long || m_value is short) return enumType._INTEGER;
                if (m_value is double || m_value is float || m_value is decimal) return enumType._DOUBLE;
                return enumType._STRING;
            }
        }

        public enumValueType GetValueType() { return m_valueType; }

        public bool GetValue(ref double value)
        {
            if (m_value is bool || m_value == null) return false;
            if (m_value is string) return double.TryParse((string)m_value, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            value = Convert.ToDouble(m_value, CultureInfo.InvariantCulture);
            return true;
        }

        public bool GetValue(ref int value)
        {
            if (m_value is bool || m_value == null) return false;
            if (m_value is string) return int.TryParse((string)m_value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            value = Convert.ToInt32(m_value, CultureInfo.InvariantCulture);
            return true;
        }

        public bool GetValue(ref bool value)
        {
            if (m_value is bool) { value = (bool)m_value; return true; }
            return m_value is string && bool.TryParse((string)m_value, out value);
        }

        public bool GetValue(ref string value)
        {
            if (m_value == null) return false;
            value = Convert.ToString(m_value, CultureInfo.InvariantCulture);
            return true;
        }

        public override string ToString() { return Convert.ToString(m_value, CultureInfo.InvariantCulture); }
    }
    #endregion

    #region Properties
    public abstract class FwProperty : FwEntity
    {
        protected FwProperty(string name) { Name = name; }

        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class FwPropertySingleValue : FwProperty
    {
        public FwPropertySingleValue(ref string name) : base(name) { }

        public FwValue Value { get; set; }
    }

    /// A property with an upper and a lower bound, and a set point.
    public class FwPropertyBoundedValue : FwProperty
    {
        public FwPropertyBoundedValue(ref string name) : base(name) { }

        public FwValue UpperValue { get; set; }
        public FwValue LowerValue { get; set; }
        public FwValue SetPointValue { get; set; }
    }

    public class FwPropertyListValue : FwProperty
    {
        public FwPropertyListValue(ref string name) : base(name) { }

        public IList<FwValue> Value { get; set; } = new List<FwValue>();
    }

    public class FwPropertyEnumeratedValue : FwProperty
    {
        public FwPropertyEnumeratedValue(ref string name, FwValue value) : base(name) { EnumerationValue = value; }

        public FwValue EnumerationValue { get; set; }
    }

    /// A property whose value is another object (a calendar date, a person...).
    public class FwPropertyReferenceValue : FwProperty
    {
        public FwPropertyReferenceValue(ref string name, object reference) : base(name) { PropertyReferenceOd = reference; }

        public object PropertyReferenceOd { get; set; }
        public bool IsCalendarDate() { return PropertyReferenceOd is DateTime; }
    }

    /// The property sets of an object, by set name.
    public class FwPropertySet : FwEntity
    {
        public IDictionary<string, IList<FwProperty>> PropertyDictionary { get; } = new Dictionary<string, IList<FwProperty>>();

        /// Adds the properties to the named set (making the set when it is new).
        public void AddList(ref string setName, IList<FwProperty> properties)
        {
            IList<FwProperty> list;
            if (!PropertyDictionary.TryGetValue(setName, out list))
                PropertyDictionary[setName] = list = new List<FwProperty>();
            foreach (FwProperty p in properties)
                list.Add(p);
        }
    }
    #endregion

    #region Quantities
    public abstract class FwPhysicalQuantity : FwEntity
    {
        protected FwPhysicalQuantity(string name) { Name = name; }

        public string Name { get; set; }
    }

    public class FwPhysicalSimpleQuantity : FwPhysicalQuantity
    {
        public FwPhysicalSimpleQuantity(ref string name, double value, enumPhysicalSimpleQuantityType quantityType) : base(name)
        {
            Value = value; QuantityType = quantityType;
        }

        public object Value { get; private set; }
        public enumPhysicalSimpleQuantityType QuantityType { get; private set; }
    }

    /// A named set of quantities of an element (IfcElementQuantity).
    public class FwElementQuantity : FwEntity
    {
        public FwElementQuantity(string name) { Name = name; }

        public string Name { get; private set; }
        public IList<FwPhysicalQuantity> QuantityList { get; } = new List<FwPhysicalQuantity>();

        public void Add(FwPhysicalSimpleQuantity quantity) { QuantityList.Add(quantity); }
    }
    #endregion
}
