/*
 * Defines one counter class per element kind, each passing its own kCounterType to OpCounterBase
 * and then setting an upper-case name prefix, plus OpStaticCounters, a static registry that maps
 * each counter type to one registered ICounter. Callers register counters with AddCounter, then
 * call Increment, GetValue or GetIncrementedName by type; all three throw when the type was never
 * registered. Initialize forwards to every registered counter and Clear drops all registrations,
 * while the storey counter lives outside that dictionary.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.Aec.Ifc.Interop
{
  /// <summary>
  /// CounterPrefix is assigned after the base constructor has run with the type, so nothing in that
  /// base constructor can see the prefix; every counter class here follows this order.
  /// </summary>
  public class OpZoneCounter : OpCounterBase
  {
    public OpZoneCounter()
      : base(kCounterType.OpZone)
    {
      CounterPrefix = "ZONE";
    }
  }
    /// <summary>
    /// Every counter class in this file passes a different kCounterType, which matters because
    /// OpStaticCounters keeps only one counter per type.
    /// </summary>
    public class OpRampFlightCounter : OpCounterBase
    {
        public OpRampFlightCounter()
            : base(kCounterType.OpRampFlight)
        {
            CounterPrefix = "RAMPFLIGHT";
        }
    }
    public class OpStairFlightCounter : OpCounterBase
    {
        public OpStairFlightCounter()
            : base(kCounterType.OpStairFlight)
        {
            CounterPrefix = "STAIRFLIGHT";
        }
    }
    #region MEP
    /// <summary>
    /// The groups from here to the civil region differ from the counters above only in their type
    /// and prefix.
    /// </summary>
    public class OpDistributionChamberElementCounter : OpCounterBase
    {
      public OpDistributionChamberElementCounter()
          : base(kCounterType.OpDistributionChamberElement)
        {
            CounterPrefix = "DISTRIBUTIONCHAMBERELEMENT";
        }
    }
    public class OpDistributionControlElementCounter : OpCounterBase
    {
        public OpDistributionControlElementCounter()
            : base(kCounterType.OpDistributionControlElement)
        {
            CounterPrefix = "DISTRIBUTIONCONTROLELEMENT";
        }
    }
    public class OpDistributionFlowElementCounter : OpCounterBase
    {
        public OpDistributionFlowElementCounter()
            : base(kCounterType.OpDistributionFlowElement)
        {
            CounterPrefix = "DISTRIBUTIONFLOWELEMENT";
        }
    }
    public class OpElectricDistributionPointCounter : OpCounterBase
    {
        public OpElectricDistributionPointCounter()
            : base(kCounterType.OpElectricDistributionPoint)
        {
            CounterPrefix = "ELECTRICDISTRIBUTIONPOINT";
        }
    }
    public class OpEnergyConversionDeviceCounter : OpCounterBase
    {
        public OpEnergyConversionDeviceCounter()
            : base(kCounterType.OpEnergyConversionDevice)
        {
            CounterPrefix = "ENERGYCONVERSIONDEVICE";
        }
    }
    public class OpFlowControllerCounter : OpCounterBase
    {
        public OpFlowControllerCounter()
            : base(kCounterType.OpFlowController)
        {
            CounterPrefix = "FLOWCONTROLLER";
        }
    }
    public class OpFlowFittingCounter : OpCounterBase
    {
        public OpFlowFittingCounter()
            : base(kCounterType.OpFlowFitting)
        {
            CounterPrefix = "FLOWFITTING";
        }
    }
    public class OpFlowMovingDeviceCounter : OpCounterBase
    {
        public OpFlowMovingDeviceCounter()
            : base(kCounterType.OpFlowMovingDevice)
        {
            CounterPrefix = "FLOWMOVINGDEVICE";
        }
    }
    public class OpFlowSegmentCounter : OpCounterBase
    {
        public OpFlowSegmentCounter()
            : base(kCounterType.OpFlowSegment)
        {
            CounterPrefix = "FLOWSEGMENT";
        }
    }
    public class OpFlowStorageDeviceCounter : OpCounterBase
    {
        public OpFlowStorageDeviceCounter()
            : base(kCounterType.OpFlowStorageDevice)
        {
            CounterPrefix = "FLOWSTORAGEDEVICE";
        }
    }
    public class OpFlowTerminalCounter : OpCounterBase
    {
        public OpFlowTerminalCounter()
            : base(kCounterType.OpFlowTerminal)
        {
            CounterPrefix = "FLOWTERMINAL";
        }
    }
    public class OpFlowTreatmentDeviceCounter : OpCounterBase
    {
        public OpFlowTreatmentDeviceCounter()
            : base(kCounterType.OpFlowTreatmentDevice)
        {
            CounterPrefix = "FLOWTREATMENTDEVICE";
        }
    }
    #endregion
    #region ProductExtension
    public class OpChamferEdgeFeatureCounter : OpCounterBase
    {
        public OpChamferEdgeFeatureCounter()
            : base(kCounterType.OpChamferEdgeFeature)
        {
            CounterPrefix = "CHAMFEREDGEFEATURE";
        }
    }
    public class OpRoundedEdgeFeatureCounter : OpCounterBase
    {
        public OpRoundedEdgeFeatureCounter()
            : base(kCounterType.OpRoundedEdgeFeature)
        {
            CounterPrefix = "ROUNDEDEDGEFEATURE";
        }
    }
    public class OpDiscreteAccessoryCounter : OpCounterBase
    {
        public OpDiscreteAccessoryCounter()
            : base(kCounterType.OpDiscreteAccessory)
        {
            CounterPrefix = "DISCRETEACCESSORY";
        }
    }
    public class OpFastenerCounter : OpCounterBase
    {
        public OpFastenerCounter()
            : base(kCounterType.OpFastener)
        {
            CounterPrefix = "FASTENER";
        }
    }
    public class OpMechanicalFastenerCounter : OpCounterBase
    {
        public OpMechanicalFastenerCounter()
            : base(kCounterType.OpMechanicalFastener)
        {
            CounterPrefix = "MECHANICALFASTENER";
        }
    }
    #endregion
    #region StructureExtension
    public class OpBuildingElementPartCounter : OpCounterBase
    {
        public OpBuildingElementPartCounter()
            : base(kCounterType.OpBuildingElementPart)
        {
            CounterPrefix = "BUILDINGELEMENTPART";
        }
    }
    public class OpFootingCounter : OpCounterBase
    {
        public OpFootingCounter()
            : base(kCounterType.OpFooting)
        {
            CounterPrefix = "FOOTING";
        }
    }
    public class OpPileCounter : OpCounterBase
    {
        public OpPileCounter()
            : base(kCounterType.OpPile)
        {
            CounterPrefix = "PILE";
        }
    }
    public class OpReinforcingBarCounter : OpCounterBase
    {
        public OpReinforcingBarCounter()
            : base(kCounterType.OpReinforcingBar)
        {
            CounterPrefix = "REINFORCINGBAR";
        }
    }
    public class OpReinforcingMeshCounter : OpCounterBase
    {
        public OpReinforcingMeshCounter()
            : base(kCounterType.OpReinforcingMesh)
        {
            CounterPrefix = "REINFORCINGMESH";
        }
    }
    public class OpTendonCounter : OpCounterBase
    {
        public OpTendonCounter()
            : base(kCounterType.OpTendon)
        {
            CounterPrefix = "TENDON";
        }
    }
    public class OpTendonAnchorCounter : OpCounterBase
    {
        public OpTendonAnchorCounter()
            : base(kCounterType.OpTendonAnchor)
        {
            CounterPrefix = "TENDONANCHOR";
        }
    }
    public class OpPlateCounter : OpCounterBase
    {
        public OpPlateCounter()
            : base(kCounterType.OpPlate)
        {
            CounterPrefix = "PLATE";
        }
    }
    public class OpBlockCounter : OpCounterBase
    {
        public OpBlockCounter()
            : base(kCounterType.OpBlock)
        {
            CounterPrefix = "BLOCK";
        }
    }

    #endregion
    #region Site
    public class OpSiteGeometryCounter : OpCounterBase
    {
        public OpSiteGeometryCounter()
            : base(kCounterType.OpSiteGeometry)
        {
            CounterPrefix = "SITEGEOMETRY";
        }
    }

    #endregion
    #region Civil
    public class OpAlignmentCounter : OpCounterBase
    {
        public OpAlignmentCounter()
            : base( kCounterType.OpAlignment)
        {
            CounterPrefix = "ALIGNMENT";
        }
    }
#endregion

    /// <summary>
    /// Uses kCounterType.Undefined with an empty prefix; since registration is keyed by type,
    /// OpStaticCounters can hold only one such undefined-type counter.
    /// </summary>
    public class OpCommonCounter : OpCounterBase
    {
        public OpCommonCounter()
            : base(kCounterType.Undefined)
        {
            CounterPrefix = String.Empty;
        }
    }

    // Manages all the counters in the am context.
    public class OpStaticCounters
    {
      /// <summary>
      /// The private constructor leaves only static members, so all counter state is shared
      /// process-wide.
      /// </summary>
      private OpStaticCounters()
      {
      }

      /// <summary>
      /// The field is readonly, but the dictionary itself is public and mutable, so any code can
      /// add or remove entries directly, outside AddCounter.
      /// </summary>
      public static readonly IDictionary<kCounterType, ICounter> s_counters = new Dictionary<kCounterType, ICounter>();


      /// <summary>
      /// Returns a counter held in its own field rather than in s_counters, so Clear and Initialize
      /// here do not touch it.
      /// </summary>
      public static ICounter StoreyCounter
      {
        get
        {
          return s_storeyCounter;
        }
      }
      public static void Clear()
      {
        // After Clear every lookup by type throws until counters are registered again.
        s_counters.Clear();
      }

      public static void Initialize()
      {
        // Forwards to each registered counter's own Initialize; counters removed by Clear and the
        // storey counter are not reached.
        foreach (var counterInDict in s_counters)
        {
          counterInDict.Value.Initialize();
        }
      }

      private static void AddCounter(kCounterType opType, ICounter counter)
      {
        // Dictionary.Add throws on a duplicate key, which is why the public overload checks first.
        s_counters.Add(opType, counter);
      }

      public static void AddCounter(ICounter counter)
      {
        kCounterType opType = counter.GetCounterType();
        // The first counter registered for a type wins; a later counter of the same type is
        // ignored without error, even if it is a different instance.
        if (s_counters.ContainsKey(opType))
        {
          // already there, return.    
          return;
        }

        AddCounter(opType, counter);
      }

      public static int Increment(kCounterType opType)
      {
        ICounter counter;
        // An unregistered type falls through to the ApplicationException below, whose message
        // names the type; nothing is registered on demand.
        if (s_counters.TryGetValue(opType, out counter))
        {
          return counter.Increment();
        }
        

        // Unable to find this counter.
        throw new ApplicationException("Counter not in application: " + opType.ToString());
      }

      /// <summary>
      /// Static field initializers run before any static member is first used, so StoreyCounter is
      /// never read before this assignment even though it appears further down.
      /// </summary>
      static ICounter s_storeyCounter = new OpStoreyCounter();

      public static int GetValue(kCounterType opType)
      {
        ICounter counter;
        // Same lookup and failure rule as Increment, but delegates to the registered counter's
        // GetValue.
        if (s_counters.TryGetValue(opType, out counter))
        {
          return counter.GetValue();
        }
        
        // Unable to find this counter.
        throw new ApplicationException("Counter not in application: " + opType.ToString());
      }

      public static string GetIncrementedName(kCounterType opType)
      {
        ICounter counter;
        // Same lookup rule; the name text, including any use of the prefix, comes entirely from
        // the registered counter's GetIncrementedName.
        if (s_counters.TryGetValue(opType, out counter))
        {
          return counter.GetIncrementedName();
        }
       

        // Unable to find this counter.
        throw new ApplicationException("Counter not in application: " + opType.ToString());
      }
    }
}
