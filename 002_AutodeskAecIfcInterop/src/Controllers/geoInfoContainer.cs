/*
 * Internal value type that groups geographic fields: name, description and datum as strings, a
 * north direction as Vector3d, latitude, longitude and altitude as doubles, and eastings,
 * northings and orthogonal height as ints.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Aec.Ifc.Interop.Controllers
{
    internal struct geoInfoContainer
    {
       
        public string          name;
        public string          description;
        public string          datum;
        public Vector3d        northDir;
        public double          latitude;
        public double          longitude;
        public double          altitude;
        public int             eastings;
        public int northings;
        public int orthogonalHeight;
    }
}
