/*
 * Exception type derived from ApplicationException, built without any message.
 */
using System;

namespace Autodesk.Aec.Ifc.Interop
{
    class NoGeometryFromStreamException : System.ApplicationException
    {
        public NoGeometryFromStreamException()
            : base()
        {
        }
    }
}
