// Stand-in for the IFC framework's mapping of AutoCAD Architecture data (Autodesk.Aec.Ifc.Mapping.OpenIFC):
// the profiles that a wall's plan section gives for one of its components.
using System.Collections.Generic;
using Autodesk.Aec.Geometry;

namespace Autodesk.Aec.Ifc.Mapping.OpenIFC
{
    /// The profiles of one component (by its index in the wall style) of a wall section.
    public class ProfileComponentIndexPair
    {
        public ProfileComponentIndexPair(Profile profile, int componentIndex)
        {
            ProfileList = new List<Profile>();
            if (profile != null)
                ProfileList.Add(profile);
            ComponentIndex = componentIndex;
        }

        public int ComponentIndex { get; private set; }
        public IList<Profile> ProfileList { get; set; }
    }
}
