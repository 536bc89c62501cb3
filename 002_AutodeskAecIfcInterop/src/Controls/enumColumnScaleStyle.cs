namespace Autodesk.Aec.Ifc.Interop.Controls
{
    public enum enumColumnScaleStyle
    {
        Slide = 0,  // Adjacent column width not change , by adjusting ElasticArea accordingly
        Spring = 1, // Adjacent column width be adjusted accordingly
    }
}
