/*
 * Builds a cache key for importing a structural member style from the style's base key, a
 * standard-member flag, a material layer set id and a copied list of profiles. Either constructor
 * fills the same three fields, so keys built from a style object or from a step id compare alike.
 * Equals, GetHashCode and ToString all read these fields together with the base key's own.
 */
using Autodesk.Aec.Ifc.FrameWork;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Aec.Ifc.Interop
{
    public class OpKeyStyleImportStructuralMember : CacheManagement.OpKeyStyleImportBase
    {
        internal bool IsStandardMember { get; private set; }
        internal string MaterialLayerSetId { get; private set; }
        internal IList<FwProfile> FwProfiles { get; private set; }

        public OpKeyStyleImportStructuralMember(FwStyleBase style,
            bool isStandardMember,
            IList<FwProfile> profiles,
            FwMaterialSelect matLayerComponents
        ) : base(style)
        {
            IsStandardMember = isStandardMember;

            // With no material selection, an empty id keeps later Equals, GetHashCode and ToString
            // calls on a non-null string.
            if (matLayerComponents != null)
            {
                MaterialLayerSetId = matLayerComponents.GetOdIfcLineNumber().ToString();
            }
            else
            {
                MaterialLayerSetId = string.Empty;
            }

            // The list holds each profile's Clone() result, so adding or removing items in the
            // caller's list does not change this key.
            FwProfiles = profiles.Select(p => p.Clone()).ToList();
        }

        public OpKeyStyleImportStructuralMember(ulong styleStepId,
            bool isStandardMember,
            IList<FwProfile> profiles,
            string matLayerSetId
        ) : base(styleStepId)
        {
            IsStandardMember = isStandardMember;
            MaterialLayerSetId = matLayerSetId;
            FwProfiles = profiles.Select(p => p.Clone()).ToList();
        }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }
            // The cast assumes base.Equals returns true only for a key of this type.
            var other = (OpKeyStyleImportStructuralMember)obj;
            if (!this.IsStandardMember.Equals(other.IsStandardMember))
            {
                return false;
            }
            if (!this.MaterialLayerSetId.Equals(other.MaterialLayerSetId))
            {
                return false;
            }
            if (!this.FwProfiles.Count.Equals(other.FwProfiles.Count))
            {
                return false;
            }
            // Profiles are compared by position, so the same profiles in a different order make
            // the keys unequal.
            for (int i = 0; i < this.FwProfiles.Count; i++)
            {
                if (!this.FwProfiles[i].Equals(other.FwProfiles[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool operator ==(OpKeyStyleImportStructuralMember o1, OpKeyStyleImportStructuralMember o2)
        {
            // A null left side equals only a null right side.
            if (ReferenceEquals(o1, null))
            {
                return ReferenceEquals(o2, null);
            }
            return o1.Equals(o2);
        }

        public static bool operator !=(OpKeyStyleImportStructuralMember o1, OpKeyStyleImportStructuralMember o2)
        {
            return !(o1 == o2);
        }

        public override int GetHashCode()
        {
            var returnHash = base.GetHashCode() ^ this.IsStandardMember.GetHashCode() ^ this.MaterialLayerSetId.GetHashCode();
            // Profile hashes are XORed, so the order does not matter: [A,B] and [B,A] hash alike,
            // and a pair such as [A,A] adds 0.
            if (this.FwProfiles.Count > 0)
            {
                int profileHash = 0;
                foreach (var p in this.FwProfiles)
                {
                    // Starting from 0 gives the same result as a plain XOR, since 0 ^ h is h.
                    profileHash = profileHash == 0 ? p.GetHashCode() : profileHash ^ p.GetHashCode();
                }
                returnHash ^= profileHash;
            }
            return returnHash;
        }

        public override string ToString()
        {
            // The text is the base key, the flag and the material id joined by spaces, followed by
            // each profile's text.
            string myhash = string.Format("{0} {1} {2}",
                base.ToString(),
                this.IsStandardMember.ToString(),
                this.MaterialLayerSetId.ToString());

            foreach (var fwp in this.FwProfiles)
            {
                myhash = myhash + " " + fwp.ToString();
            }

            return myhash;
        }
    }
}
