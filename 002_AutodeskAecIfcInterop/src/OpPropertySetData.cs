/*
 * Turns FrameWork properties, physical quantities and plain name/value pairs into a read-only
 * record of name, value and two type tags. DataType is the property-data type that describes how
 * Value is stored (Text, Real, Integer, TrueFalse or List). OpDataType is the IFC-side type, where
 * one could be found. Each constructor starts from empty Text defaults and then chooses a branch
 * by the runtime type of its input. The FrameWork constructor resolves OpDataType by parsing
 * FrameWork value-type names into OpPropertyDef.OpDataType.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Autodesk.Aec.PropertyData;

namespace Autodesk.Aec.Ifc.Interop
{
    public class OpPropertySetData
    {
		private string m_name;
		private object m_value;
		private DataType m_dataType;

        /// <summary>
        /// Some constructors and branches never assign this, so it stays at enum value 0, which is
        /// OpDataType.Boolean.
        /// </summary>
        private OpPropertyDef.OpDataType m_opDataType;

		/// <summary>
		/// PreProcess takes the property by ref and can replace it before anything is read. Setting
		/// empty Text first means any branch that matches nothing, or whose read fails, still
		/// yields the name with an empty text value.
		/// </summary>
		public OpPropertySetData( FrameWork.FwProperty property )
		{
            OpPropertySetProcessorUtils.PreProcess(ref property);
			m_name = property.Name;
			m_value = string.Empty;
			m_dataType = DataType.Text;

            // Only the first matching type in this is-chain is handled, so a property of none of
            // these types keeps the empty Text defaults.
            if (property is FrameWork.FwPropertySingleValue)
			{
                FrameWork.FwPropertySingleValue propSingle = property as FrameWork.FwPropertySingleValue;
                // A null Value skips the switch and the type lookup, so OpDataType stays Boolean.
                if (propSingle != null && propSingle.Value != null)
                {
                    FrameWork.FwValue value = propSingle.Value;

                    switch (value.DataType)
                    {
                        case FrameWork.FwValue.enumType._BOOLEAN:
                            {
                                bool val = false;
                                // If GetValue returns false, m_value stays the empty string and
                                // DataType stays Text, even though the value was Boolean.
                                if (value.GetValue(ref val))
                                {
                                    m_value = val;
                                    m_dataType = DataType.TrueFalse;
                                }

                            }
                            break;
                        case FrameWork.FwValue.enumType._DOUBLE:
                            {
                                double val = 0.0;
                                if (value.GetValue(ref val))
                                {
                                    m_value = val;
                                    m_dataType = DataType.Real;
                                }

                            }
                            break;
                        case FrameWork.FwValue.enumType._INTEGER:
                            {
                                int val = 0;
                                if (value.GetValue(ref val))
                                {
                                    m_value = val;
                                    m_dataType = DataType.Integer;

                                    // An IfcLogical arrives as an int and is exported as List
                                    // text: 0 becomes "FALSE", 1 "UNKNOWN" and 2 "TRUE". Any other
                                    // int keeps its numeric value but is still tagged List.
                                    if (value.GetValueType() == FrameWork.enumValueType._IFCLOGICAL)
                                    {
                                        m_dataType = DataType.List;

                                        if (0 == val)
                                        {
                                            m_value = "FALSE";
                                        }
                                        else if (1 == val)
                                        {
                                            m_value = "UNKNOWN";
                                        }
                                        else if (2 == val)
                                        {
                                            m_value = "TRUE";
                                        }
                                    }
                                }

                            }
                            break;
                        case FrameWork.FwValue.enumType._STRING:
                            {
                                string val = string.Empty;

                                if (value.GetValue(ref val))
                                {
                                    m_value = val;
                                    m_dataType = DataType.Text;
                                }

                            }
                            break;
                        // Other FwValue types reset to empty Text, though the value-type lookup
                        // below still runs.
                        default:
                            m_value = string.Empty;
                            m_dataType = DataType.Text;
                            break;
                    }

                    // Drops the leading character of the enum name and parses the rest ignoring
                    // case, so _IFCLOGICAL resolves to IfcLogical. A name with no matching
                    // OpDataType member makes Enum.Parse throw ArgumentException.
                    FrameWork.enumValueType type = value.GetValueType();
                    if (type != FrameWork.enumValueType._UNKNOWN)
                        m_opDataType = (OpPropertyDef.OpDataType)Enum.Parse(typeof(OpPropertyDef.OpDataType), type.ToString().Substring(1), true);
                    else
                        m_opDataType = OpPropertyDef.OpDataType.Undefined;
                }

			}
            else if (property is FrameWork.FwPropertyEnumeratedValue)
			{
                FrameWork.FwPropertyEnumeratedValue propEV = property as FrameWork.FwPropertyEnumeratedValue;
                if (propEV != null)
                {
                    FrameWork.FwValue evValue = propEV.EnumerationValue;
                    string val = string.Empty;
                    if (evValue != null && evValue.GetValue(ref val))
                    {
                        m_value = val;
                        m_dataType = DataType.List;
                    }
                    // Set even when the enumeration value is null or unreadable, in which case
                    // Value stays empty Text.
                    m_opDataType = OpPropertyDef.OpDataType.IfcPropertyEnumeration;
                }
			}
            else if ( property is FrameWork.FwPropertyReferenceValue )
			{
                FrameWork.FwPropertyReferenceValue propRef = property as FrameWork.FwPropertyReferenceValue;
                if (propRef != null)
                {
                    // Only calendar dates are converted; other reference values keep empty Text
                    // and OpDataType Boolean.
                    if (propRef.IsCalendarDate())
                    {
                        int nDay = 0, nMonth = 0, nYear = 0;
                        if (FrameWork.FwCalendarDateHelper.GetInstance().GetOdCalendarDate(propRef.PropertyReferenceOd, ref nDay, ref nMonth, ref nYear))
                        {
                            // The DateTime constructor throws ArgumentOutOfRangeException for an
                            // impossible day, month or year. The text form pads day and month to
                            // two digits and puts the four-digit year last.
                            DateTime calendarDate = new DateTime(nYear, nMonth, nDay);
                            m_value = calendarDate.ToString( "dd-MM-yyyy" );
                            m_dataType = DataType.Text;
                            m_opDataType = OpPropertyDef.OpDataType.IfcCalendarDate;
                        }
                    }
                }
			}
            else if (property is FrameWork.FwPropertyBoundedValue)
			{
                FrameWork.FwPropertyBoundedValue propBounded = property as FrameWork.FwPropertyBoundedValue;
                if (propBounded != null)	// if it is a bounded value, then we need to separate them up by comma.
				{
                    // The name suffix marks the value as bounded, since Value itself becomes plain
                    // bracketed text.
                    m_name = property.Name + "[IfcPropertyBoundedValue]";
                    double upperValue = 0.0;
                    double lowerValue = 0.0;
                    double setPointValue = 0.0;

                    // OpDataType comes only from the upper value; with no upper value, or an
                    // _UNKNOWN one, it stays Undefined.
                    m_opDataType = OpPropertyDef.OpDataType.Undefined;
                    if (propBounded.UpperValue != null)
                    {
                        FrameWork.FwValue propValue = propBounded.UpperValue;
                        // The GetValue result is ignored, so a failed read leaves the bound at
                        // 0.0.
                        propValue.GetValue(ref upperValue);

                        FrameWork.enumValueType type = propValue.GetValueType();
                        if (type != FrameWork.enumValueType._UNKNOWN)
                            m_opDataType = (OpPropertyDef.OpDataType)Enum.Parse(typeof(OpPropertyDef.OpDataType), type.ToString().Substring(1), true);
                    }

                    if (propBounded.LowerValue != null)
                    {
                        FrameWork.FwValue propValue = propBounded.LowerValue;
                        propValue.GetValue(ref lowerValue);
                    }
                    if (propBounded.SetPointValue != null)
                    {
                        FrameWork.FwValue propValue = propBounded.SetPointValue;
                        propValue.GetValue(ref setPointValue);
                    }
                    // With upper 10, lower 2 and set point 5, a 2xx schema gives "[10,2]" and a
                    // 4xx schema gives "[10,2,5]". If neither check holds, Value stays the empty
                    // string set at the start.
                    if (OpUtils.IsSchema2xx())
                        m_value = "[" + upperValue.ToString() + "," + lowerValue.ToString() + "]";
                    else if (OpUtils.IsSchema4xx())
                        m_value = "[" + upperValue.ToString() + "," + lowerValue.ToString() + "," + setPointValue.ToString() + "]";
                    m_dataType = DataType.Text;
                }
			}
            else if (property is FrameWork.FwPropertyListValue)
			{
                FrameWork.FwPropertyListValue propList = property as FrameWork.FwPropertyListValue;
                if (propList != null)	// if it is a listed value, then we need to separate them up by semicolon.
				{
                    // The suffix marks the value as a list, since the items are joined into one
                    // string.
                    m_name = property.Name + "[IfcPropertyListValue]";

					StringBuilder sb = new StringBuilder();
                    foreach (FrameWork.FwValue value in propList.Value)
					{
						string val = string.Empty;
						// An item of any other data type adds an empty string, but it still takes
						// a separator slot.
						switch ( value.DataType )
						{
                            case FrameWork.FwValue.enumType._DOUBLE:
								double dval = 0.0;
								value.GetValue(ref dval);
								val = dval.ToString();
								break;
							case FrameWork.FwValue.enumType._INTEGER:
								int ival = 0;
								value.GetValue(ref ival);
								val = ival.ToString();
								break;
							case FrameWork.FwValue.enumType._STRING:
								value.GetValue(ref val);
								break;
						}

                        // The separator goes only between items, so the items 1, "a" and 2.5 join
                        // as "1;a;2.5".
                        if ( 0 < sb.Length )
                            sb.Append( ";" );

                        sb.Append( val );
					}
					
					m_value = sb.ToString();
					m_dataType = DataType.Text;

                    // OpDataType comes from the first item alone, so the list must hold at least
                    // one item here.
                    FrameWork.enumValueType type = propList.Value[0].GetValueType();
                    if (type != FrameWork.enumValueType._UNKNOWN)
                        m_opDataType = (OpPropertyDef.OpDataType)Enum.Parse(typeof(OpPropertyDef.OpDataType), type.ToString().Substring(1), true);
                    else
                        m_opDataType = OpPropertyDef.OpDataType.Undefined;
                }
			}
		}

        /// <summary>
        /// PreProcess gets a base-typed local, so any object it assigns lands in tempPhyQ; the code
        /// below keeps reading simpleQuantity.
        /// </summary>
        public OpPropertySetData( FrameWork.FwPhysicalSimpleQuantity simpleQuantity )
        {
            FrameWork.FwPhysicalQuantity tempPhyQ = simpleQuantity;
            OpPropertySetProcessorUtils.PreProcess(ref tempPhyQ);

            // Each known quantity type adds its resource-string suffix to the name; other types
            // leave the name unchanged.
            m_name = ((FrameWork.FwPhysicalQuantity)simpleQuantity).Name;
            switch (simpleQuantity.QuantityType )
            {
                case FrameWork.enumPhysicalSimpleQuantityType.AREA:
                    m_name += res.AecIfcDNTResource.IFC_QUANTITY_AREA;
                    break;

                case FrameWork.enumPhysicalSimpleQuantityType.COUNT:
                    m_name += res.AecIfcDNTResource.IFC_QUANTITY_COUNT;
                    break;

                case FrameWork.enumPhysicalSimpleQuantityType.LENGTH:
                    m_name += res.AecIfcDNTResource.IFC_QUANTITY_LENGTH;
                    break;

                case FrameWork.enumPhysicalSimpleQuantityType.TIME:
                    m_name += res.AecIfcDNTResource.IFC_QUANTITY_TIME;
                    break;

                case FrameWork.enumPhysicalSimpleQuantityType.VOLUME:
                    m_name += res.AecIfcDNTResource.IFC_QUANTITY_VOLUME;
                    break;

                case FrameWork.enumPhysicalSimpleQuantityType.WEIGHT:
                    m_name += res.AecIfcDNTResource.IFC_QUANTITY_WEIGHT;
                    break;
            }
            // Always tagged Real whatever the quantity type, including COUNT; OpDataType is not
            // set and stays Boolean.
            m_value = simpleQuantity.Value;
            m_dataType = DataType.Real;
        }

		/// <summary>
		/// Null name or value becomes the empty string; OpDataType stays Boolean.
		/// </summary>
		public OpPropertySetData( string name, string value )
		{
			m_name = name ?? string.Empty;
			m_value = value ?? string.Empty;
			m_dataType = DataType.Text;
		}

        /// <summary>
        /// Tags the value Real; OpDataType is not assigned and stays Boolean.
        /// </summary>
        public OpPropertySetData(string name, double value)
        {
            m_name = name ?? string.Empty;
            m_value = value;
            m_dataType = DataType.Real;
        }

        /// <summary>
        /// Takes the OpDataType from the caller and derives DataType from the runtime type of
        /// value. bool, double, int and long are matched in that order, and long is tagged Integer
        /// but kept as a long. Any other object, such as a float or a string, is tagged Text but
        /// stored as the same object, not converted to a string; null becomes the empty string.
        /// </summary>
        public OpPropertySetData(string name, object value, OpPropertyDef.OpDataType dataType)
        {
            m_name = name ?? string.Empty;
            m_opDataType = dataType;
            if (value is bool)
            {
                bool val = (bool)value;
                m_value = val;
                m_dataType = DataType.TrueFalse;
            }
            else if (value is double)
            {
                double val = (double)value;
                m_value = val;
                m_dataType = DataType.Real;
            }
            else if (value is int)
            {
                int val = (int)value;
                m_value = val;
                m_dataType = DataType.Integer;
            }
            else if (value is long)
            {
                long val = (long)value;
                m_value = val;
                m_dataType = DataType.Integer;
            }
            else
            {
                m_value = value ?? string.Empty;
                m_dataType = DataType.Text;
            }
        }

		public DataType DataType
		{
			get { return m_dataType; }
		}
		public string Name
		{
			get { return m_name; }
		}
		public object Value
		{
			get { return m_value; }
		}

        /// <summary>
        /// Holds Boolean, the enum's 0 value, for every constructor path that never assigns it.
        /// </summary>
        public OpPropertyDef.OpDataType OpDataType
        {
            get { return m_opDataType; }
        }
    };
}
