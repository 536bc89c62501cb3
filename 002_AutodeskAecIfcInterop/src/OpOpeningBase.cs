using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.FrameWork;
using Door = Autodesk.Aec.Arch.DatabaseServices.Door;
using Window = Autodesk.Aec.Arch.DatabaseServices.Window;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using Opening = Autodesk.Aec.Arch.DatabaseServices.Opening;
using WindowAssembly = Autodesk.Aec.Arch.DatabaseServices.WindowAssembly;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Base of the objects that fill or make an opening in a wall: doors, windows and openings.
    /// AEC always builds them swinging to the right: a mirrored object has a left handed coordinate system,
    /// which is exported as a right handed one swinging to the left.
    /// </summary>
    internal abstract class OpOpeningBase : OpProductBase
    {
        private OpWall m_voidsOpWall = null;

        #region Constructors
        protected OpOpeningBase(ObjectId id, Matrix3d transformation)
            : base(id, transformation)
        {
        }

        protected OpOpeningBase(FwProductBase obj)
            : base(obj)
        {
        }

        protected OpOpeningBase(AecIfcCacheNode cacheNode)
            : base(cacheNode)
        {
        }
        #endregion

        /// <summary>
        /// The wall whose opening this object fills, on import
        /// </summary>
        public OpWall VoidsOpWall
        {
            get { return m_voidsOpWall; }
            set { m_voidsOpWall = value; }
        }

        #region Abstract methods
        /// <summary>
        /// The IFC opening that this object fills, on import
        /// </summary>
        protected abstract FwOpening GetFwOpening();

        /// <summary>
        /// Whether the imported object swings to the left, so that it has to be flipped around its X axis
        /// </summary>
        protected abstract bool HasToBeFlipped();
        #endregion

        #region Position
        /// <summary>
        /// Right handed coordinate system of the object in its drawing, with the origin at its lower left corner
        /// </summary>
        public Matrix3d GetPosition()
        {
            return OpUtils.ReadObject(AcadObjectId, (Geo geo) => GetPosition(geo), Matrix3d.Identity);
        }

        /// <summary>
        /// Right handed coordinate system of a door, window or opening: a mirrored one has its X axis
        /// reversed and its origin moved by its width
        /// </summary>
        public static Matrix3d GetPosition(Geo geo)
        {
            CoordinateSystem3d cs = geo.GeoEcs.CoordinateSystem3d;
            Vector3d xAxis = cs.Xaxis.Length > 0 ? cs.Xaxis.GetNormal() : cs.Xaxis;
            Vector3d yAxis = cs.Yaxis.Length > 0 ? cs.Yaxis.GetNormal() : cs.Yaxis;
            Vector3d zAxis = cs.Zaxis.Length > 0 ? cs.Zaxis.GetNormal() : cs.Zaxis;
            Point3d origin = cs.Origin;

            if (xAxis.CrossProduct(yAxis).DotProduct(zAxis) < 0)
            {
                origin = origin.Add(xAxis.MultiplyBy(GetWidth(geo)));
                xAxis = xAxis.Negate();
            }

            return new Matrix3d(new double[] { xAxis.X, yAxis.X, zAxis.X, origin.X,
                                               xAxis.Y, yAxis.Y, zAxis.Y, origin.Y,
                                               xAxis.Z, yAxis.Z, zAxis.Z, origin.Z,
                                               0, 0, 0, 1 });
        }

        /// <summary>
        /// Rough width of a door, window, opening or window assembly
        /// </summary>
        public static double GetWidth(Geo geo)
        {
            if (geo is WindowAssembly)
                return (geo as WindowAssembly).Length;
            if (geo is Door)
                return (geo as Door).RoughWidth;
            if (geo is Window)
                return (geo as Window).RoughWidth;
            if (geo is Opening)
                return (geo as Opening).Width;
            return 0.0;
        }

        /// <summary>
        /// Rough height of a door, window, opening or window assembly
        /// </summary>
        public static double GetHeight(Geo geo)
        {
            if (geo is WindowAssembly)
                return (geo as WindowAssembly).Height;
            if (geo is Door)
                return (geo as Door).RoughHeight;
            if (geo is Window)
                return (geo as Window).RoughHeight;
            if (geo is Opening)
                return (geo as Opening).Height;
            return 0.0;
        }

        private Matrix3d GetGeoEcs()
        {
            return OpUtils.ReadObject(AcadObjectId, (Geo geo) => geo.GeoEcs, Matrix3d.Identity);
        }

        /// <summary>
        /// Whether the object was mirrored in the drawing (left handed coordinate system)
        /// </summary>
        protected bool IsMirrored()
        {
            CoordinateSystem3d cs = GetGeoEcs().CoordinateSystem3d;
            return cs.Xaxis.CrossProduct(cs.Yaxis).DotProduct(cs.Zaxis) < 0;
        }

        /// <summary>
        /// Whether the object swings to the left: AEC objects swing to the right unless they are mirrored
        /// </summary>
        protected bool IsSwingToLeft()
        {
            return IsMirrored();
        }

        /// <summary>
        /// Whether the object is upside down: its Z axis points downwards
        /// </summary>
        protected bool IsFlipZ()
        {
            return GetGeoEcs().CoordinateSystem3d.Zaxis.Z < 0;
        }
        #endregion

        #region Import helpers
        /// <summary>
        /// Profile of the IFC opening that this object fills, made of the profiles of its extrusions
        /// </summary>
        protected Profile GetOpeningProfile()
        {
            FwOpening fwOpening = GetFwOpening();
            if (fwOpening == null || fwOpening.BodyRepresentation == null || fwOpening.BodyRepresentation.GeometryList == null)
                return null;

            IList<FwExtrudedAreaSolid> extrusions = new List<FwExtrudedAreaSolid>();
            foreach (FwGeometry geometry in fwOpening.BodyRepresentation.GeometryList)
            {
                if (geometry is FwExtrudedAreaSolid)
                    extrusions.Add(geometry as FwExtrudedAreaSolid);
            }
            if (extrusions.Count == 0)
                return null;

            Matrix3d profileTransformation;
            return OpGeometryFactory.GetInstance().CreateProfile(extrusions, Matrix3d.Identity, out profileTransformation);
        }

        /// <summary>
        /// Opening profile mirrored in its X extents when the object has to be flipped
        /// </summary>
        protected Profile GetMirroredOpeningProfile()
        {
            Profile profile = GetOpeningProfile();
            if (profile == null || !HasToBeFlipped())
                return profile;

            Point2d low, high;
            profile.Extent(out low, out high);
            profile.TransformBy(new Matrix2d(new double[] { -1, 0, low.X + high.X,
                                                             0, 1, 0,
                                                             0, 0, 1 }));
            return profile;
        }

        /// <summary>
        /// A style can be shared through the import cache when the opening is rectangular
        /// </summary>
        protected bool CanBeOptimized()
        {
            Profile profile = GetOpeningProfile();
            return profile == null || OpGeometryFactory.GetInstance().IsRectangularProfile(profile);
        }

        /// <summary>
        /// Mirrors the entities of a block in place, across the plane through the middle of their X extents
        /// </summary>
        protected void FlipCustomBlockAroundX(ObjectId blockTableId)
        {
            if (!OpUtils.IsValidObjectId(blockTableId))
                return;

            TransactionManager tm = blockTableId.Database.TransactionManager;
            using (Transaction tr = tm.StartTransaction())
            {
                BlockTableRecord btr = tm.GetObject(blockTableId, OpenMode.ForRead) as BlockTableRecord;
                List<Entity> entities = new List<Entity>();
                double minX = double.MaxValue, maxX = double.MinValue;
                foreach (ObjectId id in btr)
                {
                    Entity entity = tm.GetObject(id, OpenMode.ForWrite) as Entity;
                    if (entity == null)
                        continue;
                    entities.Add(entity);
                    Extents3d extents = entity.GeometricExtents;
                    minX = Math.Min(minX, extents.MinPoint.X);
                    maxX = Math.Max(maxX, extents.MaxPoint.X);
                }

                if (entities.Count > 0)
                {
                    Matrix3d mirror = Matrix3d.Mirroring(new Plane(new Point3d((minX + maxX) / 2.0, 0, 0), Vector3d.XAxis));
                    foreach (Entity entity in entities)
                        entity.TransformBy(mirror);
                }
                tr.Commit();
            }
        }
        #endregion
    }
}
