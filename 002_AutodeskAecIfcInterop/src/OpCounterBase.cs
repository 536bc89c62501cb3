/*
 * Numbers the objects of each export category and builds default names from that number.
 * OpCounterBase holds a running count, a category tag and a name prefix, and all three can be set
 * publicly. Each subclass only fixes the tag and the prefix in its constructor, most prefixes from
 * literals and two from resource strings. Callers reset with Initialize, advance with Increment,
 * and read the current value through GetValue or GetIncrementedName, which formats the value
 * without advancing it.
 */
namespace Autodesk.Aec.Ifc.Interop
{
    public class OpCounterBase : ICounter
    {
        /// <summary>
        /// Starts at 0 from field initialization, and Increment adds before returning, so the first
        /// value handed out is 1. In C#'s default unchecked context, ++ past int.MaxValue wraps to
        /// int.MinValue.
        /// </summary>
        private int m_counter;
        private kCounterType m_opType = kCounterType.Undefined;
        /// <summary>
        /// GetIncrementedName inserts this between the fixed "IFC" and the count. It stays empty
        /// until a subclass constructor sets it.
        /// </summary>
        private string s_recNamePrefix = string.Empty;

        /// <summary>
        /// Protected, so only subclasses construct counters; the tag passed here is what
        /// GetCounterType reports until CounterType is reassigned.
        /// </summary>
        protected OpCounterBase(kCounterType opType)
        {
            m_opType = opType;
        }

        public int Counter
        {
            get { return m_counter; }
            set { m_counter = value; }
        }

        public kCounterType CounterType
        {
            get { return m_opType; }
            set { m_opType = value; }
        }

        public string CounterPrefix
        {
            get { return s_recNamePrefix; }
            set { s_recNamePrefix = value; }
        }

        /// <summary>
        /// Resets the count to zero, so the next Increment returns 1 again.
        /// </summary>
        public void Initialize()
        {
            Counter = 0;
        }

        public kCounterType GetCounterType()
        {
            return CounterType;
        }

        /// <summary>
        /// Adds one and returns the new value, e.g. 4 becomes 5 and 5 is returned.
        /// </summary>
        public int Increment()
        {
            Counter++;
            return Counter;
        }

        public int GetValue()
        {
            return Counter;
        }
        /// <summary>
        /// Reads the counter field directly and leaves it unchanged, so the name shows the number
        /// from the last Increment. With prefix STAIR and count 3 the result is "IFCSTAIR (3)". Two
        /// calls without an Increment between them return the same name.
        /// </summary>
        public string GetIncrementedName()
        {
            string default_name = string.Format("IFC{0} ({1})", CounterPrefix, m_counter.ToString());
            return default_name;
        }
    }

    /// <summary>
    /// Unlike the parameterless subclasses, this one takes its tag from the caller while the prefix
    /// stays fixed.
    /// </summary>
    public class OpLayerCounter : OpCounterBase
    {
        public OpLayerCounter(kCounterType opType)
            : base(opType)
        {
            CounterPrefix = "IFCDefaultLayer";
        }

    }

    public class OpMaterialCounter : OpCounterBase
    {

        public OpMaterialCounter()
            : base(kCounterType.OpMaterialCounter)
        {
            CounterPrefix = "IFCMATERIAL";
        }

    }

    /// <summary>
    /// Like the layer counter, the tag comes from the caller and only the prefix is fixed here.
    /// </summary>
    public class OpStyleCounter : OpCounterBase
    {
        public OpStyleCounter(kCounterType opType)
            : base(opType)
        {
            CounterPrefix = "STYLE";
        }
    }

    public class OpProxyCounter : OpCounterBase
    {
 
        public OpProxyCounter()
            : base(kCounterType.OpProxy)
        {
            // The prefix comes from the resource class rather than a literal, so its text depends
            // on the resources that are loaded.
            CounterPrefix = Autodesk.Aec.Ifc.Interop.res.AecIfcInteropCommon.IFCPROXY;
        }

    }

    public class OpOpeningCounter : OpCounterBase
    {

        public OpOpeningCounter()
            : base(kCounterType.OpOpening)
        {
            CounterPrefix = "OPENING";
        }

    }

    public class OpMemberShapeCounter : OpCounterBase
    {
 
        public OpMemberShapeCounter()
            : base(kCounterType.OpMemberNodeShape)
        {
            CounterPrefix = "SHAPE";
        }

    }

    public class OpStoreyCounter : OpCounterBase
    {

        public OpStoreyCounter()
            : base(kCounterType.OpStorey)
        {
            CounterPrefix = Autodesk.Aec.Ifc.Interop.res.AecIfcInteropCommon.Storey;
        }

    }

    public class OpStairCounter : OpCounterBase
    {
    
        public OpStairCounter()
            : base(kCounterType.OpStair)
        {
            CounterPrefix = "STAIR";
        }

    }

    public class OpRampCounter : OpCounterBase
    {

        public OpRampCounter()
            : base(kCounterType.OpRamp)
        {
            CounterPrefix = "RAMP";
        }

    }

    public class OpRailingCounter : OpCounterBase
    {

        public OpRailingCounter()
            : base(kCounterType.OpRailing)
        {
            CounterPrefix = "RAILING";
        }

    }

    public class OpRoofCounter : OpCounterBase
    {

        public OpRoofCounter()
            : base(kCounterType.OpRoof)
        {
            CounterPrefix = "ROOF";
        }

    }

    public class OpBuildingElementProxyCounter : OpCounterBase
    {

        public OpBuildingElementProxyCounter()
            : base(kCounterType.OpBuildingElementProxy)
        {
            CounterPrefix = "BUILDINGELEMENTPROXY";
        }
    }

    public class OpCoveringCounter : OpCounterBase
    {

        public OpCoveringCounter()
            : base(kCounterType.OpCovering)
        {
            CounterPrefix = "COVERING";
        }

    }

    public class OpDistributionElementCounter : OpCounterBase
    {

        public OpDistributionElementCounter()
            : base(kCounterType.OpDistributionElement)
        {
            CounterPrefix = "DISTRIBUTIONELEMENT";
        }
 
    }

    public class OpElementAssemblyCounter : OpCounterBase
    {
  
        public OpElementAssemblyCounter()
            : base(kCounterType.OpElementAssembly)
        {
            CounterPrefix = "ELEMENTASSEMBLY";
        }

    }

    public class OpFurnishingElementCounter : OpCounterBase
    {

        public OpFurnishingElementCounter()
            : base(kCounterType.OpFurnishingElement)
        {
            CounterPrefix = "FURNISHINGELEMENT";
        }

    }

    public class OpProjectionElementCounter : OpCounterBase
    {
 
        public OpProjectionElementCounter()
            : base(kCounterType.OpProjectionElement)
        {
            CounterPrefix = "PROJECTIONELEMENT";
        }

    }

    public class OpTransportElementCounter : OpCounterBase
    {

        public OpTransportElementCounter()
            : base(kCounterType.OpTransportElement)
        {
            CounterPrefix = "TRANSPORTELEMENT";
        }
    }
}
