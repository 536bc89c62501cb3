namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Conversion of the solids added to walls (SAG: solid added geometry): a wall custom geometry whose
    /// description starts with one of these tags stands for an object of its own, a railing or an insert,
    /// and is exported as such rather than merged into the wall body
    /// </summary>
    internal static class OpSAGConvert
    {
        public static readonly string SAG_AS_RAILING = "SAG_AS_RAILING";
        public static readonly string SAG_AS_INSERT = "SAG_AS_INSERT";
    }
}
