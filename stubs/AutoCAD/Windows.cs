// Stand-in for AutoCAD's ribbon and palettes (Autodesk.AutoCAD.Ribbon, Autodesk.AutoCAD.Windows,
// Autodesk.Windows): a ribbon that can be enabled and disabled, and command tool tips.
namespace Autodesk.Windows
{
    public class RibbonControl
    {
        public bool IsEnabled { get; set; } = true;
    }

    public class CommandToolTipContent
    {
        public string Text { get; set; }
    }

    public class CommandToolTip
    {
        public object BasicContent { get; set; }

        public string CommandName { get; set; }

        public string HelpTopic { get; set; }
    }
}

namespace Autodesk.AutoCAD.Windows
{
    public class PaletteSet
    {
    }
}

namespace Autodesk.AutoCAD.Ribbon
{
    public class RibbonPaletteSet : Autodesk.AutoCAD.Windows.PaletteSet
    {
        public Autodesk.Windows.RibbonControl RibbonControl { get; } = new Autodesk.Windows.RibbonControl();
    }

    public static class RibbonServices
    {
        public static RibbonPaletteSet RibbonPaletteSet { get; } = new RibbonPaletteSet();
    }
}
