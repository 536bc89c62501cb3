using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.Interop.res;
using AcColor = Autodesk.AutoCAD.Colors.Color;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using Exception = System.Exception;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Helpers shared by the whole interop: conversions between AutoCAD's geometry and colours and the
    /// framework's, placements, tolerant comparisons, names, file names, schema and object look-ups.
    /// </summary>
    public static class OpUtils
    {
        #region Constants
        /// <summary>
        /// Tolerance of the comparisons of lengths and angles.
        /// </summary>
        private const double TOLERANCE = 1.0e-6;

        /// <summary>
        /// Cosine of 45 degrees: vectors closer than that to a line are semi-parallel to it.
        /// </summary>
        private const double COS_45 = 0.70710678118654752;

        private const string IFC_ZIP_EXTENSION = ".ifczip";
        private const string INVALID_FILE_NAME_CHARS = "<>:\"/\\|?*";
        /// <summary>
        /// The base is greedy, so only the last group counts: "A (1) (2)" has base "A (1)" and
        /// number 2.
        /// </summary>
        private static readonly Regex s_incrementedName = new Regex(@"^(?<base>.*) \((?<number>\d+)\)$");
        #endregion

        #region Points and Vectors
        public static FwPoint AcadPointToFwPoint(Point3d point)
        {
            return new FwPoint(point.X, point.Y, point.Z);
        }

        public static FwVector AcadVectorToFwVector(Vector3d vector)
        {
            return new FwVector(vector.X, vector.Y, vector.Z);
        }

        public static Point3d FwPointToADTPoint(FwPoint point)
        {
            return new Point3d(point.X, point.Y, point.Z);
        }

        public static Vector3d FwVectorToADTVector(FwVector vector)
        {
            return new Vector3d(vector.X, vector.Y, vector.Z);
        }

        /// <summary>
        /// Whether the two vectors lie within 45 degrees of one line, in either direction.
        /// </summary>
        public static bool VectorsSemiParellel(Vector3d v1, Vector3d v2)
        {
            // The length test keeps zero vectors out of the division; a zero vector is never
            // semi-parallel.
            double dLength = v1.Length * v2.Length;
            // Abs counts opposite directions as parallel; the strict test leaves exactly 45
            // degrees to rounding.
            return dLength > TOLERANCE && Math.Abs(v1.DotProduct(v2)) / dLength > COS_45;
        }

        /// <summary>
        /// Whether the two vectors point more than 90 degrees apart.
        /// </summary>
        public static bool VectorsInSemiAntiDirection(Vector3d v1, Vector3d v2)
        {
            // Perpendicular vectors, and any zero vector, give false.
            return v1.DotProduct(v2) < 0.0;
        }
        #endregion

        #region Coordinate Systems and Matrices
        /// <summary>
        /// The framework's coordinate system of AutoCAD's one.
        /// </summary>
        public static FwCoordinate AcadCoord3dToFwCoord(CoordinateSystem3d coordinateSystem)
        {
            return new FwCoordinate(AcadPointToFwPoint(coordinateSystem.Origin), AcadVectorToFwVector(coordinateSystem.Xaxis),
                                    AcadVectorToFwVector(coordinateSystem.Yaxis), AcadVectorToFwVector(coordinateSystem.Zaxis));
        }

        /// <summary>
        /// The matrix that maps the coordinate system's local coordinates to its parent's: its axes are the
        /// columns, its location the translation. Missing axes are completed as IFC does: X along the world X,
        /// Z along the world Z (or X x Y in a two-dimensional system), Y = Z x X.
        /// </summary>
        public static Matrix3d FwCoordToAcadMatrix3d(FwCoordinate coordinate)
        {
            // No coordinate system means no transformation.
            if (coordinate == null)
                return Matrix3d.Identity;

            Point3d origin = coordinate.Location == null ? Point3d.Origin : FwPointToADTPoint(coordinate.Location);
            Vector3d xAxis = coordinate.XDir == null ? Vector3d.XAxis : FwVectorToADTVector(coordinate.XDir).GetNormal();
            Vector3d zAxis;
            if (coordinate.ZDir != null)
                zAxis = FwVectorToADTVector(coordinate.ZDir).GetNormal();
            else if (coordinate.YDir != null)
                zAxis = xAxis.CrossProduct(FwVectorToADTVector(coordinate.YDir)).GetNormal();
            else
                zAxis = Vector3d.ZAxis;
            Vector3d yAxis;
            // Only when both Y and Z are given is Y taken as given; X is then used as given too,
            // not projected.
            if (coordinate.YDir != null && coordinate.ZDir != null)
            {
                yAxis = FwVectorToADTVector(coordinate.YDir).GetNormal();
            }
            else
            {
                // Projects X onto the plane normal to Z so the axes come out perpendicular. For
                // example, X = (0.707, 0, 0.707) with Z = (0, 0, 1) becomes (1, 0, 0).
                xAxis = (xAxis - xAxis.DotProduct(zAxis) * zAxis).GetNormal();
                // Z x X completes a right-handed system from the two unit, perpendicular axes.
                yAxis = zAxis.CrossProduct(xAxis);
            }
            return CreateMatrix(origin, xAxis, yAxis, zAxis);
        }

        /// <summary>
        /// AutoCAD's two-dimensional coordinate system of the framework's one (Z is dropped).
        /// </summary>
        public static CoordinateSystem2d FwCoordToAcadCoord2d(FwCoordinate coordinate)
        {
            // The Z components are dropped, so the axes are projected onto the XY plane.
            CoordinateSystem3d cs = FwCoordToAcadMatrix3d(coordinate).CoordinateSystem3d;
            return new CoordinateSystem2d(new Point2d(cs.Origin.X, cs.Origin.Y), new Vector2d(cs.Xaxis.X, cs.Xaxis.Y),
                                          new Vector2d(cs.Yaxis.X, cs.Yaxis.Y));
        }

        /// <summary>
        /// The placement of an object in world coordinates: its relative placements composed up the chain of
        /// the placements it is relative to.
        /// </summary>
        public static FwCoordinate GetAbsolutePlacement(FwObjectPlacement placement)
        {
            return AcadCoord3dToFwCoord(GetAbsoluteMatrix(placement).CoordinateSystem3d);
        }

        /// <summary>
        /// The placement of an object in the coordinates of its container's placement.
        /// </summary>
        public static FwCoordinate GetRelativePlacement(FwObjectPlacement objectPlacement, FwObjectPlacement containerPlacement)
        {
            // The object's world matrix is expressed in the container's frame.
            Matrix3d objectToContainer = GetTransformationBetweenMatrixs(GetAbsoluteMatrix(containerPlacement), GetAbsoluteMatrix(objectPlacement));
            return AcadCoord3dToFwCoord(objectToContainer.CoordinateSystem3d);
        }

        /// <summary>
        /// The transformation from the child's coordinates to the parent's, both given in world coordinates.
        /// </summary>
        public static Matrix3d GetTransformationBetweenMatrixs(Matrix3d parent, Matrix3d child)
        {
            // The parent matrix must be invertible.
            return parent.Inverse() * child;
        }

        /// <summary>
        /// Whether the matrix's axes make a right-handed system.
        /// </summary>
        public static bool IsRightHand(Matrix3d matrix)
        {
            // The axes are the matrix's first three columns, as CreateMatrix lays them out.
            Vector3d xAxis = new Vector3d(matrix[0, 0], matrix[1, 0], matrix[2, 0]);
            Vector3d yAxis = new Vector3d(matrix[0, 1], matrix[1, 1], matrix[2, 1]);
            Vector3d zAxis = new Vector3d(matrix[0, 2], matrix[1, 2], matrix[2, 2]);
            // The sign of the triple product gives the handedness; degenerate axes give zero,
            // hence false.
            return xAxis.CrossProduct(yAxis).DotProduct(zAxis) > 0.0;
        }

        /// <summary>
        /// The matrix with its Y axis reversed, which turns a left-handed system right-handed and back.
        /// </summary>
        public static Matrix3d MirrorMatrixOnY(Matrix3d matrix)
        {
            double[] elements = matrix.ToArray();
            // ToArray is row-major, so index row * 4 + 1 is column 1, the Y axis. The translation
            // column is left untouched, and row 3 holds 0 there.
            for (int row = 0; row < 4; row++)
                elements[row * 4 + 1] = -elements[row * 4 + 1];
            return new Matrix3d(elements);
        }

        /// <summary>
        /// The reflection in the plane: p' = p - 2 ((p - q) . n) n, q a point of the plane and n its unit normal.
        /// </summary>
        public static Matrix3d CreateMirrorMatrix(Plane plane)
        {
            Vector3d n = plane.Normal.GetNormal();
            // Example: the plane z = 5 with normal (0, 0, 1) gives d = 10, so z maps to -z + 10
            // and points with z = 5 stay put.
            double d = 2.0 * (plane.PointOnPlane - Point3d.Origin).DotProduct(n);
            double[] nv = { n.X, n.Y, n.Z };
            // The bottom row stays 0, 0, 0 and then 1 at element 15, as an affine matrix needs.
            double[] elements = new double[16];
            for (int row = 0; row < 3; row++)
            {
                for (int col = 0; col < 3; col++)
                    elements[row * 4 + col] = (row == col ? 1.0 : 0.0) - 2.0 * nv[row] * nv[col];
                elements[row * 4 + 3] = d * nv[row];
            }
            elements[15] = 1.0;
            return new Matrix3d(elements);
        }

        private static Matrix3d CreateMatrix(Point3d origin, Vector3d xAxis, Vector3d yAxis, Vector3d zAxis)
        {
            // Row-major array, so each axis fills a column and the origin fills the last column.
            return new Matrix3d(new double[] { xAxis.X, yAxis.X, zAxis.X, origin.X,
                                               xAxis.Y, yAxis.Y, zAxis.Y, origin.Y,
                                               xAxis.Z, yAxis.Z, zAxis.Z, origin.Z,
                                               0.0, 0.0, 0.0, 1.0 });
        }

        private static Matrix3d GetAbsoluteMatrix(FwObjectPlacement placement)
        {
            Matrix3d matrix = Matrix3d.Identity;
            // a chain of placements is short; the bound only guards against a cycle
            for (int nDepth = 0; placement != null && nDepth < 1000; nDepth++)
            {
                // Premultiplying applies each parent's placement after its child's, so the result
                // is root x ... x parent x object. A null placement gives the identity.
                matrix = FwCoordToAcadMatrix3d(placement.RelativePlacement) * matrix;
                placement = placement.PlacementRelTo;
            }
            return matrix;
        }
        #endregion

        #region Comparisons
        public static bool IsEqual(double d1, double d2)
        {
            // Strict: a difference of exactly TOLERANCE is not equal.
            return Math.Abs(d1 - d2) < TOLERANCE;
        }

        public static bool IsLesserThan(double d1, double d2)
        {
            // True only where d1 is smaller by more than the tolerance.
            return d1 < d2 - TOLERANCE;
        }

        public static bool IsLesserThanOrEqual(double d1, double d2)
        {
            // Also true where d1 exceeds d2 by less than the tolerance, for example 1.0000005
            // against 1.0.
            return d1 < d2 + TOLERANCE;
        }
        #endregion

        #region Colours
        /// <summary>
        /// AutoCAD's true colour of the framework's RGB colour (components from 0 to 1); null for none.
        /// </summary>
        public static AcColor FwColor2AcColor(FwColourRgb color)
        {
            if (color == null)
                return null;
            // ToByte clamps and rounds, so 0.5 gives 127.5, which Math.Round takes to the even
            // 128.
            return AcColor.FromColor(System.Drawing.Color.FromArgb(ToByte(color.Red), ToByte(color.Green), ToByte(color.Blue)));
        }

        /// <summary>
        /// The framework's RGB colour (components from 0 to 1) of AutoCAD's colour; null for none.
        /// </summary>
        public static FwColourRgb ACAColor2FwColor(AcColor color)
        {
            if (color == null)
                return null;
            System.Drawing.Color value = color.ColorValue;
            // 128 / 255 = 0.502, which ToByte turns back into 128, so colours survive the round
            // trip.
            return new FwColourRgb(value.R / 255.0, value.G / 255.0, value.B / 255.0);
        }

        public static bool IsBlackOrWhite(System.Drawing.Color color)
        {
            // Alpha is ignored.
            return (color.R == 0 && color.G == 0 && color.B == 0) || (color.R == 255 && color.G == 255 && color.B == 255);
        }

        private static int ToByte(double dRatio)
        {
            return (int)Math.Round(Math.Max(0.0, Math.Min(1.0, dRatio)) * 255.0);
        }
        #endregion

        #region Names and Strings
        /// <summary>
        /// The next name of a series: "Name" gives "Name (2)", "Name (2)" gives "Name (3)".
        /// </summary>
        public static string GetIncrementedName(string sName)
        {
            // Null is treated as empty, which gives " (2)".
            sName = sName ?? string.Empty;
            Match match = s_incrementedName.Match(sName);
            int nNumber;
            // The bound keeps nNumber + 1 from overflowing. A number that int cannot hold, or
            // int.MaxValue itself, falls through, so "A (99999999999)" gives "A (99999999999)
            // (2)".
            if (match.Success && int.TryParse(match.Groups["number"].Value, out nNumber) && nNumber < int.MaxValue)
                return string.Format("{0} ({1})", match.Groups["base"].Value, nNumber + 1);
            return string.Format("{0} ({1})", sName, 2);
        }

        /// <summary>
        /// The name without the number that GetIncrementedName appended.
        /// </summary>
        public static string RemoveIncrementedName(string sName)
        {
            if (string.IsNullOrEmpty(sName))
                return sName;
            Match match = s_incrementedName.Match(sName);
            // Any trailing " (n)" is removed, also one that was part of the name itself: "Room
            // (1)" gives "Room". Only one level is removed.
            return match.Success ? match.Groups["base"].Value : sName;
        }

        /// <summary>
        /// The name of the drawing that receives the imported project: the given one, else the project's name,
        /// made a valid file name with the .dwg extension.
        /// </summary>
        public static string CreateDwgName(OpProject project, string sOldDwgName)
        {
            string sName = sOldDwgName;
            if (string.IsNullOrEmpty(sName) && project != null)
                sName = string.IsNullOrEmpty(project.Name) ? project.LongName : project.Name;
            if (string.IsNullOrEmpty(sName))
                sName = "Project";

            // Only the file part is cleaned; the folder part is kept as given.
            string sFolder = Path.GetDirectoryName(sName);
            string sFile = Path.GetFileName(sName);
            foreach (char c in INVALID_FILE_NAME_CHARS + new string(Path.GetInvalidFileNameChars()))
                sFile = sFile.Replace(c, '_');
            // A given name keeps whatever extension it has. A name taken from the project gets
            // .dwg unless it already ends in it, so "Level 1.2" becomes "Level 1.2.dwg".
            if (!Path.HasExtension(sFile)
                || (string.IsNullOrEmpty(sOldDwgName) && !string.Equals(Path.GetExtension(sFile), ".dwg", StringComparison.OrdinalIgnoreCase)))
                sFile += ".dwg";
            return string.IsNullOrEmpty(sFolder) ? sFile : Path.Combine(sFolder, sFile);
        }

        /// <summary>
        /// Cuts the text into pieces that each fit with the prefix and suffix in nMaxLength characters,
        /// for the header's strings of limited length. No text gives no piece.
        /// </summary>
        public static IList<string> SplitString(string sText, uint nMaxLength, string sPrefix, string sSuffix)
        {
            IList<string> pieces = new List<string>();
            if (string.IsNullOrEmpty(sText))
                return pieces;

            sPrefix = sPrefix ?? string.Empty;
            sSuffix = sSuffix ?? string.Empty;
            // The Max keeps the loop advancing when the prefix and suffix leave no room, but
            // pieces then exceed nMaxLength. For example, 10 characters with a maximum of 6 and
            // one-character prefix and suffix give pieces of 4, 4 and 2.
            int nPieceLength = Math.Max(1, (int)nMaxLength - sPrefix.Length - sSuffix.Length);
            for (int nStart = 0; nStart < sText.Length; nStart += nPieceLength)
                pieces.Add(sPrefix + sText.Substring(nStart, Math.Min(nPieceLength, sText.Length - nStart)) + sSuffix);
            return pieces;
        }

        /// <summary>
        /// The value as a string; empty for null.
        /// </summary>
        public static string ObjectAsString(object value)
        {
            return value == null ? string.Empty : value.ToString();
        }

        /// <summary>
        /// The framework's value as text: booleans, numbers and strings; empty for other values.
        /// </summary>
        public static string GetStringFromFwValue(FwValue value)
        {
            if (value == null)
                return string.Empty;

            switch (value.DataType)
            {
                case FwValue.enumType._BOOLEAN:
                    {
                        bool bValue = false;
                        // GetValue reports whether the value could be read as that type; numbers
                        // follow the current culture.
                        return value.GetValue(ref bValue) ? bValue.ToString() : string.Empty;
                    }
                case FwValue.enumType._DOUBLE:
                    {
                        double dValue = 0.0;
                        return value.GetValue(ref dValue) ? dValue.ToString() : string.Empty;
                    }
                case FwValue.enumType._INTEGER:
                    {
                        int nValue = 0;
                        return value.GetValue(ref nValue) ? nValue.ToString() : string.Empty;
                    }
                case FwValue.enumType._STRING:
                    {
                        string sValue = string.Empty;
                        return value.GetValue(ref sValue) ? sValue : string.Empty;
                    }
                default:
                    return string.Empty;
            }
        }
        #endregion

        #region Files
        /// <summary>
        /// Whether the string is a well-formed path of a file: a file name without invalid characters.
        /// </summary>
        public static bool IsValidFileName(string sFileName)
        {
            // A path ending in a separator has no file name and is rejected by the last test.
            if (string.IsNullOrWhiteSpace(sFileName) || !IsValidDirectoryName(sFileName))
                return false;
            string sName = Path.GetFileName(sFileName);
            return !string.IsNullOrWhiteSpace(sName) && sName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Whether the string is a well-formed path of a folder.
        /// </summary>
        public static bool IsValidDirectoryName(string sDirectoryName)
        {
            if (string.IsNullOrWhiteSpace(sDirectoryName) || sDirectoryName.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return false;
            try
            {
                // Only the exceptions caught below become false.
                Path.GetFullPath(sDirectoryName);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (NotSupportedException)
            {
                return false;
            }
            catch (PathTooLongException)
            {
                return false;
            }
        }

        /// <summary>
        /// Whether the file name (the path's last part) holds a character that no file system accepts in names.
        /// </summary>
        public static bool HasInvalidCharFileName(string sFileName)
        {
            string sName = Path.GetFileName(sFileName ?? string.Empty);
            if (sName.IndexOfAny(INVALID_FILE_NAME_CHARS.ToCharArray()) >= 0 || sName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return true;
            foreach (char c in sName)
            {
                if (char.IsControl(c))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The full path of the file name; the name itself where it is no valid path.
        /// </summary>
        public static string ToFullPathFilename(string sFileName)
        {
            // A name that is no valid path is returned unchanged, possibly relative.
            return IsValidDirectoryName(sFileName) ? Path.GetFullPath(sFileName) : sFileName;
        }

        /// <summary>
        /// Completes a file name typed alone or relative: it goes into the base folder and gets the extension where it has none.
        /// </summary>
        public static void GetFullNameFromRelPath(string sBaseFolder, string sExtension, ref string sFileName)
        {
            // An invalid name is left as it is, without an exception.
            if (!IsValidFileName(sFileName))
                return;
            // Rooted names keep their folder. Where the base folder is not valid, the name stays
            // relative and GetFullPath resolves it against the current directory.
            if (!Path.IsPathRooted(sFileName) && IsValidDirectoryName(sBaseFolder))
                sFileName = Path.Combine(sBaseFolder, sFileName);
            // ChangeExtension adds the dot itself, so ".ifc" and "ifc" both give one dot. A name
            // with any extension, such as "model.v2", keeps it.
            if (!Path.HasExtension(sFileName) && !string.IsNullOrEmpty(sExtension))
                sFileName = Path.ChangeExtension(sFileName, sExtension.TrimStart('.'));
            sFileName = Path.GetFullPath(sFileName);
        }

        public static bool IsIfcZipFile(string sFileName)
        {
            return !string.IsNullOrEmpty(sFileName) && string.Equals(Path.GetExtension(sFileName), IFC_ZIP_EXTENSION, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The folder where an .ifczip export writes its .ifc file before zipping it.
        /// </summary>
        public static string getIfcTempFolder()
        {
            string sFolder = Path.Combine(Path.GetTempPath(), "AecIfcInterop");
            // Has no effect where the folder exists, so it can run on every call.
            Directory.CreateDirectory(sFolder);
            return sFolder;
        }

        /// <summary>
        /// Writes the .ifczip archive holding the .ifc file (named after the archive); false where it fails.
        /// </summary>
        public static bool ZipIfcFile(string sIfcFileName, string sZipFileName)
        {
            // Each call uses a fresh subfolder, because CreateFromDirectory zips everything in the
            // folder and it must hold only this one file.
            string sFolder = Path.Combine(getIfcTempFolder(), Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(sFolder);
                // The entry is named after the archive, not after the source: "site.ifczip" holds
                // "site.ifc".
                File.Copy(sIfcFileName, Path.Combine(sFolder, Path.ChangeExtension(Path.GetFileName(sZipFileName), ".ifc")));
                // CreateFromDirectory throws where the archive file already exists.
                if (File.Exists(sZipFileName))
                    File.Delete(sZipFileName);
                // Without the base folder, the .ifc entry sits at the archive's root.
                ZipFile.CreateFromDirectory(sFolder, sZipFileName, CompressionLevel.Optimal, false);
                return true;
            }
            catch (Exception ex)
            {
                AppLogger.LogException(ex);
                return false;
            }
            finally
            {
                // Runs on success and failure alike; only the copy is removed, never the source
                // .ifc file.
                if (Directory.Exists(sFolder))
                    Directory.Delete(sFolder, true);
            }
        }

        /// <summary>
        /// Whether the drawing template is one of AutoCAD Architecture: its drawing holds AEC dictionaries
        /// (styles, definitions) in its named objects dictionary.
        /// </summary>
        public static bool IsAecTemplate(string sTemplatePath)
        {
            if (string.IsNullOrEmpty(sTemplatePath) || !File.Exists(sTemplatePath))
                return false;
            try
            {
                // The database has no default contents and belongs to no document.
                using (Database db = new Database(false, true))
                {
                    db.ReadDwgFile(sTemplatePath, FileShare.Read, false, null);
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        DBDictionary nod = tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
                        bool bIsAec = false;
                        foreach (DBDictionaryEntry entry in nod)
                        {
                            if (entry.Key.StartsWith("AEC_", StringComparison.OrdinalIgnoreCase))
                            {
                                bIsAec = true;
                                break;
                            }
                        }
                        tr.Commit();
                        return bIsAec;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.LogException(ex);
                return false;
            }
        }
        #endregion

        #region Schema
        /// <summary>
        /// Whether the framework works in an IFC2x schema.
        /// </summary>
        public static bool IsSchema2xx()
        {
            return FwConfigurator.GetInstance().IsSchema2x3();
        }

        /// <summary>
        /// Whether the framework works in an IFC4 schema.
        /// </summary>
        public static bool IsSchema4xx()
        {
            // Any schema that is not 2x3 counts as IFC4.
            return !IsSchema2xx();
        }
        #endregion

        #region Objects
        /// <summary>
        /// Whether the id names a live object: not null, valid, not erased.
        /// </summary>
        public static bool IsValidObjectId(ObjectId id)
        {
            return !id.IsNull && id.IsValid && !id.IsErased;
        }

        /// <summary>
        /// A value read from the object in a transaction of its own: the default where the id is not valid or the
        /// object is not a T.
        /// </summary>
        public static TResult ReadObject<T, TResult>(ObjectId id, Func<T, TResult> read, TResult defaultValue) where T : DBObject
        {
            if (!IsValidObjectId(id))
                return defaultValue;

            // The transaction belongs to the id's own database, which need not be the active
            // drawing's.
            using (Transaction tr = id.Database.TransactionManager.StartTransaction())
            {
                T obj = tr.GetObject(id, OpenMode.ForRead) as T;
                // read is only called on an object of type T.
                TResult value = obj == null ? defaultValue : read(obj);
                tr.Commit();
                return value;
            }
        }

        /// <summary>
        /// Whether the entity shows: it is visible and its layer is on and thawed.
        /// </summary>
        public static bool IsComponentVisible(ObjectId id)
        {
            if (!IsValidObjectId(id))
                return false;
            TransactionManager tm = id.Database.TransactionManager;
            using (Transaction tr = tm.StartTransaction())
            {
                Entity entity = tm.GetObject(id, OpenMode.ForRead) as Entity;
                bool bVisible = entity != null && entity.Visible;
                if (bVisible && IsValidObjectId(entity.LayerId))
                {
                    LayerTableRecord layer = tm.GetObject(entity.LayerId, OpenMode.ForRead) as LayerTableRecord;
                    // A layer that cannot be opened as a layer record counts as visible; an id
                    // that is no entity counts as hidden.
                    bVisible = layer == null || (!layer.IsOff && !layer.IsFrozen);
                }
                tr.Commit();
                return bVisible;
            }
        }

        /// <summary>
        /// The display representation that gives the object its geometry: the primary one of the export's display
        /// configuration, else the first that works for its class; ObjectId.Null where there is none.
        /// </summary>
        public static ObjectId GetStandardDisplayRep(ObjectId objectId)
        {
            if (!IsValidObjectId(objectId))
                return ObjectId.Null;
            ObjectId dispRepId = ObjectId.Null;
            TransactionManager tm = objectId.Database.TransactionManager;
            using (Transaction tr = tm.StartTransaction())
            {
                DBObject dbObject = tm.GetObject(objectId, OpenMode.ForRead);
                // An object that is no entity reaches GetObjectConfig as null.
                OpObjectConfig config = OpObjectConfigManager.GetInstance().GetObjectConfig(dbObject as Entity);
                if (config != null && config.PrimaryDisplayRep != null)
                {
                    dispRepId = config.PrimaryDisplayRep.ObjectId;
                }
                else
                {
                    DisplayRepresentationManager dispRepMgr = new DisplayRepresentationManager(objectId.Database);
                    // Only the first representation is taken.
                    foreach (ObjectId id in dispRepMgr.GetAllDisplayRepresentationsWorkForSpecifiedClass(dbObject.GetRXClass()))
                    {
                        dispRepId = id;
                        break;
                    }
                }
                tr.Commit();
            }
            return dispRepId;
        }

        /// <summary>
        /// The AEC object that owns the mass element (one it was made for); ObjectId.Null for a free mass element.
        /// </summary>
        public static ObjectId GetMassElementParent(ObjectId massElementId)
        {
            if (!IsValidObjectId(massElementId))
                return ObjectId.Null;
            ObjectId parentId = ObjectId.Null;
            TransactionManager tm = massElementId.Database.TransactionManager;
            using (Transaction tr = tm.StartTransaction())
            {
                MassElement massElement = tm.GetObject(massElementId, OpenMode.ForRead) as MassElement;
                // The full name is needed because Entity here is AutoCAD's entity. An owner that
                // is no AEC entity leaves the parent ObjectId.Null.
                if (massElement != null && IsValidObjectId(massElement.OwnerId)
                    && tm.GetObject(massElement.OwnerId, OpenMode.ForRead) is Autodesk.Aec.DatabaseServices.Entity)
                {
                    parentId = massElement.OwnerId;
                }
                tr.Commit();
            }
            return parentId;
        }
        #endregion

        #region Wall Justification
        /// <summary>
        /// Whether the material layer set's offset from the wall's axis puts the axis on a face or the middle
        /// of the layers (left, center or right justification) rather than anywhere else (baseline).
        /// </summary>
        public static bool GetJustified(double dOffset, double dThickness, bool bDirectionSense)
        {
            return WallJustificationType.Baseline != GetJustifiedType(dOffset, dThickness, bDirectionSense);
        }

        public static bool GetJustified(FwMaterialSelect materialSelect)
        {
            return WallJustificationType.Baseline != GetJustifiedType(materialSelect);
        }

        /// <summary>
        /// The wall's justification from its material layer set usage: the layers run from the offset along the
        /// positive side (or back along the negative one), so they lie on the axis's right, left or both sides.
        /// </summary>
        public static WallJustificationType GetJustifiedType(double dOffset, double dThickness, bool bDirectionSense)
        {
            // dLow is the edge of the layers nearest the negative side of the axis. With thickness
            // 200: offset 0 and positive gives 0 (Right); offset -100 gives -100 (Center); offset
            // 0 and negative gives -200 (Left).
            double dLow = bDirectionSense ? dOffset : dOffset - dThickness;
            // The order matters for a zero thickness: all three tests then hold, and Right wins.
            if (IsEqual(dLow, 0.0))
                return WallJustificationType.Right;
            if (IsEqual(dLow, -dThickness))
                return WallJustificationType.Left;
            if (IsEqual(dLow, -dThickness / 2.0))
                return WallJustificationType.Center;
            return WallJustificationType.Baseline;
        }

        public static WallJustificationType GetJustifiedType(FwMaterialSelect materialSelect)
        {
            double dThickness = 0.0;
            // An empty component list gives a zero thickness, so an offset of 0 counts as Right.
            foreach (FwMaterialSelect.Material layer in materialSelect.ComponentList)
                dThickness += layer.m_thickness;
            // Any sense but POSITIVE is treated as the negative one.
            return GetJustifiedType(materialSelect.Offset, dThickness, enumDirectionSense.POSITIVE == materialSelect.DirectionSense);
        }
        #endregion

        #region Export and Import
        /// <summary>
        /// Runs the export (or import) of the object unless the operation is cancelled: logs what fails, aborting the
        /// operation on I/O, memory and external errors, and warns where the run added warnings. abortOperation is the
        /// object's AbortOperation.
        /// </summary>
        internal static void RunExportOrImport(OpObjectBase obj, bool export, Action<ControllerState, ControllerSubState> abortOperation, Action run)
        {
            // The id is read lazily, only when a message needs it. Export names the AutoCAD object
            // id, import the STEP id.
            RunExportOrImport(obj.GetType().Name, () => export ? (object)obj.AcadObjectId : obj.GetStepID(), export, abortOperation,
                message => OpLogger.LogAppError(obj, message), message => OpLogger.LogAppWarning(obj, message), run);
        }

        /// <summary>
        /// The same for an object that logs its errors and warnings its own way: their messages name the class and the id
        /// </summary>
        internal static void RunExportOrImport(string className, Func<object> id, bool export, Action<ControllerState, ControllerSubState> abortOperation,
            Action<string> logError, Action<string> logWarning, Action run)
        {
            // Cancellation is only checked before the run; a stop during run is not seen here.
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }

            // The count is taken before the run so that warnings the run adds show up as a change.
            int warningCount = AppLogger.GetMessageStackWarningCount();
            try
            {
                run();
            }
            catch (System.IO.IOException e)
            {
                AppLogger.LogException(e);
                abortOperation(ControllerState.Error, ControllerSubState.ErrorIO);
            }
            catch (OutOfMemoryException e)
            {
                AppLogger.LogException(e);
                abortOperation(ControllerState.Error, ControllerSubState.ErrorOOM);
            }
            catch (System.Runtime.InteropServices.ExternalException e)
            {
                AppLogger.LogException(e);
                abortOperation(ControllerState.Error, ControllerSubState.Undefined);
            }
            catch (Exception e)
            {
                AppLogger.LogException(e);
                // FwException raised by the framework and other exceptions get different messages.
                string format = export
                    ? (e is FwException ? AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_EXCEPTION : AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_SYSTEM_EXCEPTION)
                    : (e is FwException ? AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_EXCEPTION : AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_SYSTEM_EXCEPTION);
                logError(string.Format(format, className, id()) + Environment.NewLine);
            }
            finally
            {
                // In finally, so the warning message is added after a failure or an abort too.
                if (warningCount != AppLogger.GetMessageStackWarningCount())
                {
                    string format = export ? AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_WARNING : AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_WARNING;
                    logWarning(string.Format(format, className, id()) + Environment.NewLine);
                }
            }
        }
        #endregion
    }
}
