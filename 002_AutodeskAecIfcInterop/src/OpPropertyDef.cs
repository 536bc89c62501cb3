/*
 * Holds one property definition: a name, a data type from OpDataType, an untyped value and
 * optional unit information, plus an optional OpList of strings, a material and a classification
 * number. Each property is a plain get/set over a private field with no validation, so callers can
 * pair any Value with any DataType. Both constructors assign through the properties. Any field a
 * constructor leaves alone keeps its initializer value. The nested enums are shared with
 * OpPropertySetData, which resolves OpDataType members by name.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.Aec.Ifc.Interop
{
    public class OpPropertyDef
	{
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        /// <summary>
        /// Null unless a caller assigns it, because neither constructor sets it.
        /// </summary>
        public OpList List
        {
            get { return m_list; }
            set { m_list = value; }
        }

        public OpDataType DataType
        {
            get { return m_dataType; }
            set { m_dataType = value; }
        }

        /// <summary>
        /// Stored as object with no check against DataType, so a String DataType can sit beside a
        /// double Value.
        /// </summary>
        public object Value
        {
            get { return m_value; }
            set { m_value = value; }

        }

        public OpUnit Unit
        {
            get { return m_unit; }
            set { m_unit = value; }
        }

        /// <summary>
        /// Only the six-argument constructor or this setter changes it; otherwise it stays Unitless
        /// from the field initializer.
        /// </summary>
        public OpUnit TargetUnit
        {
            get { return m_targetunit; }
            set { m_targetunit = value; }
        }

        public OpUnitType UnitType
        {
            get { return m_unitType; }
            set { m_unitType = value; }
        }

        /// <summary>
        /// Neither constructor sets this, so it reads 0 until assigned.
        /// </summary>
        public ulong ClassificationIfcLineNumb
        {
            get { return m_classificationIfcLineNumb; }
            set { m_classificationIfcLineNumb = value; }
        }

        /// <summary>
        /// Null until a caller assigns a material; no constructor takes one.
        /// </summary>
        public FrameWork.FwMaterial Material
        {
            get { return m_material; }
            set { m_material = value; }
        }

        /// <summary>
        /// Assigns all six values through the public setters, so List, Material and
        /// ClassificationIfcLineNumb keep their initializer values.
        /// </summary>
        public OpPropertyDef( string name, OpDataType dataType, object value, OpUnit unit, OpUnitType unitType, OpUnit targetUnit )
        {
            this.Name = name;
            this.DataType = dataType;
            this.Value = value;
            this.Unit = unit;
            this.UnitType = unitType;
            this.TargetUnit = targetUnit;
        }
        /// <summary>
        /// Leaves Unit and TargetUnit at Unitless and UnitType at Undefined, which come from the
        /// field initializers.
        /// </summary>
        public OpPropertyDef( string name, OpDataType dataType, object value )
        {
            this.Name = name;
            this.DataType = dataType;
            this.Value = value;
        }


		/// <summary>
		/// Field initializers run before either constructor body, so they supply the defaults for
		/// every member a constructor does not assign.
		/// </summary>
		private object			        m_value = null;
        private OpList                  m_list = null;
        private ulong                   m_classificationIfcLineNumb = 0;
        private FrameWork.FwMaterial    m_material = null;

		private string					m_name = string.Empty;
		/// <summary>
		/// Both constructors overwrite this, so String only shows if the class gains a constructor
		/// that skips DataType.
		/// </summary>
		private OpDataType				m_dataType = OpDataType.String;
		/// <summary>
		/// Unitless must be set explicitly, because default(OpUnit) is Acre (value 0); without this
		/// initializer an unset unit would read as Acre.
		/// </summary>
		private OpUnit					m_unit = OpUnit.Unitless;
		/// <summary>
		/// Set explicitly because default(OpUnitType) is Volume (value 0), not Undefined.
		/// </summary>
		private OpUnitType				m_unitType = OpUnitType.Undefined;
		private OpUnit					m_targetunit = OpUnit.Unitless;

        /// <summary>
        /// A named list of string items attached through the List property.
        /// </summary>
        public class OpList
        {
            public string Name
            {
                get { return name; }
                set { name = value; }
            }
            public System.Collections.Generic.IList<string> Items
            {
                get { return items; }
                set { items = value; }
            }

            private string name = string.Empty;
            /// <summary>
            /// Starts as an empty List&lt;string&gt;, so callers can add items without creating
            /// one; the setter can still replace it, including with null.
            /// </summary>
            private System.Collections.Generic.IList<string> items = new System.Collections.Generic.List<string>();
        }

        /// <summary>
        /// Boolean is 0 and each later member takes the next integer, so inserting a member
        /// renumbers all members after it. OpPropertySetData resolves members by name: it drops the
        /// first character of a FrameWork value-type name and parses the rest ignoring case, so
        /// _IFCLOGICAL resolves to IfcLogical. Renaming a member breaks that lookup.
        /// </summary>
        public enum OpDataType
        {
            Boolean = 0,
            Double,
            Integer,
            String,
            /// <summary>
            /// OpPropertySetData assigns this when a FrameWork value type is _UNKNOWN, or when a
            /// bounded value has no usable upper value.
            /// </summary>
            Undefined,
            IfcAbsorbedDoseMeasure,
            IfcAccelerationMeasure,
            IfcAmountOfSubstanceMeasure,
            IfcAngularVelocityMeasure,
            IfcAreaMeasure,
            IfcBoolean,
            IfcBoxAlignment,
            IfcCompoundPlaneAngleMeasure,
            IfcContextDependentMeasure,
            IfcCountMeasure,
            IfcCurvatureMeasure,
            IfcDayInMonthNumber,
            IfcDaylightSavingHour,
            IfcDescriptiveMeasure,
            IfcDimensionCount,
            IfcDoseEquivalentMeasure,
            IfcDynamicViscosityMeasure,
            IfcElectricCapacitanceMeasure,
            IfcElectricChargeMeasure,
            IfcElectricConductanceMeasure,
            IfcElectricCurrentMeasure,
            IfcElectricResistanceMeasure,
            IfcElectricVoltageMeasure,
            IfcEnergyMeasure,
            IfcFontStyle,
            IfcFontVariant,
            IfcFontWeight,
            IfcForceMeasure,
            IfcFrequencyMeasure,
            IfcGloballyUniqueId,
            IfcHeatFluxDensityMeasure,
            IfcHeatingValueMeasure,
            IfcHourInDay,
            IfcIdentifier,
            IfcIlluminanceMeasure,
            IfcInductanceMeasure,
            IfcInteger,
            IfcIntegerCountRateMeasure,
            IfcIonConcentrationMeasure,
            IfcIsothermalMoistureCapacityMeasure,
            IfcKinematicViscosityMeasure,
            IfcLabel,
            IfcLengthMeasure,
            IfcLinearForceMeasure,
            IfcLinearMomentMeasure,
            IfcLinearStiffnessMeasure,
            IfcLinearVelocityMeasure,
            IfcLuminousFluxMeasure,
            IfcLuminousIntensityDistributionMeasure,
            IfcLuminousIntensityMeasure,
            IfcMagneticFluxDensityMeasure,
            IfcMagneticFluxMeasure,
            IfcMassDensityMeasure,
            IfcMassFlowRateMeasure,
            IfcMassMeasure,
            IfcMassPerLengthMeasure,
            IfcMinuteInHour,
            IfcModulusOfElasticityMeasure,
            IfcModulusOfLinearSubgradeReactionMeasure,
            IfcModulusOfRotationalSubgradeReactionMeasure,
            IfcModulusOfSubgradeReactionMeasure,
            IfcMoistureDiffusivityMeasure,
            IfcMolecularWeightMeasure,
            IfcMomentOfInertiaMeasure,
            IfcMonetaryMeasure,
            IfcMonthInYearNumber,
            IfcNormalisedRatioMeasure,
            IfcNumericMeasure,
            IfcPHMeasure,
            IfcParameterValue,
            IfcPlanarForceMeasure,
            IfcPlaneAngleMeasure,
            IfcPositiveLengthMeasure,
            IfcPositivePlaneAngleMeasure,
            IfcPositiveRatioMeasure,
            IfcPowerMeasure,
            IfcPresentableText,
            IfcPressureMeasure,
            IfcRadioActivityMeasure,
            IfcRatioMeasure,
            IfcReal,
            IfcRotationalFrequencyMeasure,
            IfcRotationalMassMeasure,
            IfcRotationalStiffnessMeasure,
            IfcSecondInMinute,
            IfcSectionModulusMeasure,
            IfcSectionalAreaIntegralMeasure,
            IfcShearModulusMeasure,
            IfcSolidAngleMeasure,
            IfcSoundPowerMeasure,
            IfcSoundPressureMeasure,
            IfcSpecificHeatCapacityMeasure,
            IfcSpecularExponent,
            IfcSpecularRoughness,
            IfcTemperatureGradientMeasure,
            IfcText,
            IfcTextAlignment,
            IfcTextDecoration,
            IfcTextFontName,
            IfcTextTransformation,
            IfcThermalAdmittanceMeasure,
            IfcThermalConductivityMeasure,
            IfcThermalExpansionCoefficientMeasure,
            IfcThermalResistanceMeasure,
            IfcThermalTransmittanceMeasure,
            IfcThermodynamicTemperatureMeasure,
            IfcTimeMeasure,
            IfcTimeStamp,
            IfcTorqueMeasure,
            IfcVaporPermeabilityMeasure,
            IfcVolumeMeasure,
            IfcVolumetricFlowRateMeasure,
            IfcWarpingConstantMeasure,
            IfcWarpingMomentMeasure,
            IfcYearNumber,
            /// <summary>
            /// OpPropertySetData assigns IfcPropertyEnumeration and IfcCalendarDate directly
            /// instead of parsing them from a value-type name.
            /// </summary>
            IfcPropertyEnumeration,
            IfcLogical,
            IfcComplexNumber,
            IfcMaterial,
            IfcExternalReference,
            IfcCalendarDate,
            IfcPropertyBoundedValue,
            IfcPropertyListValue,
            IfcPropertyTableValue,
            IfcComplexProperty,
        };

        /// <summary>
        /// Acre is 0, so it is the default for an unassigned OpUnit; the class fields start at
        /// Unitless.
        /// </summary>
        public enum OpUnit
        {
            Acre = 0,
		    Meter,
            Millimeter,
            Centimeter,
            Decimenter,
		    Inchs,
		    Yards,
		    Feet,
		    Degree,
		    Radian,
		    Grad,
		    Unitless
        };

        /// <summary>
        /// Volume is 0 and is the default for an unassigned OpUnitType; m_unitType starts at
        /// Undefined.
        /// </summary>
        public enum OpUnitType
        {
            Volume = 0,
			Area,
			Length,
			Angle,
			Undefined
        };
    }
}
