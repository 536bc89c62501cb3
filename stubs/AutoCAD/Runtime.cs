// Stand-in for AutoCAD's runtime (Autodesk.AutoCAD.Runtime): its exception and error codes.
namespace Autodesk.AutoCAD.Runtime
{
    public enum ErrorStatus
    {
        OK = 0,
        NotApplicable = 3,
        InvalidInput = 5,
        KeyNotFound = 33,
        NullObjectId = 77,
        WasErased = 84,
        NotOpenForWrite = 80,
        FileNotFound = 87,
        InvalidKey = 171
    }

    public class Exception : System.Exception
    {
        public Exception()
            : this(ErrorStatus.NotApplicable)
        {
        }

        public Exception(ErrorStatus errorStatus)
            : this(errorStatus, errorStatus.ToString())
        {
        }

        public Exception(ErrorStatus errorStatus, string message)
            : base(message)
        {
            ErrorStatus = errorStatus;
        }

        public ErrorStatus ErrorStatus { get; }
    }
}
