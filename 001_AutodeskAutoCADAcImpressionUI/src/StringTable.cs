namespace Autodesk.AutoCAD.AcImpressionUI
{
    //Holds the strings shown to the user.
    static class StringTable
    {
        //The prompt for the first corner of a select window.

        public static string SelectWindowString1 => "\nSpecify first corner: ";

        //The prompt for the opposite corner of a select window.

        public static string SelectWindowString2 => "\nSpecify opposite corner: ";
    }
}
