// Stand-in for AutoCAD's runtime (Autodesk.AutoCAD.Runtime): its exception and error codes, the
// wrapped runtime objects with their runtime classes, and the attributes and interface by which
// AutoCAD loads a plug-in and finds its commands.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Runtime
{
    public enum ErrorStatus
    {
        OK = 0,
        NotImplementedYet = 2,
        NotApplicable = 3,
        InvalidInput = 5,
        AmbiguousOutput = 7,
        InvalidIndex = 11,
        NotThatKindOfClass = 20,
        KeyNotFound = 33,
        DuplicateKey = 36,
        NullObjectId = 77,
        NotOpenForWrite = 80,
        WasErased = 84,
        FileNotFound = 87,
        InvalidKey = 171,
        DuplicateRecordName = 172,
        LayerZeroCanNotBeFrozen = 272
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

    // A managed object that wraps a native one; the stand-in's objects are all managed.
    public abstract class DisposableWrapper : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            DeleteUnmanagedObject();
            GC.SuppressFinalize(this);
        }

        protected virtual void DeleteUnmanagedObject()
        {
        }
    }

    public abstract class RXObject : DisposableWrapper, ICloneable
    {
        public static RXClass GetClass(Type type)
        {
            return RXClass.ForType(type);
        }

        public RXClass GetRXClass()
        {
            return RXClass.ForType(GetType());
        }

        // A member-wise copy; a stand-in database object's copy is not in a database.
        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }

    // Names the native class that a managed class wraps, which is its runtime class's name
    // (e.g. [Wrapper("AecDbWall")]).
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class WrapperAttribute : Attribute
    {
        public WrapperAttribute(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; }
    }

    // The runtime class of a managed class, one for each. Its name is the one the class's
    // [Wrapper] attribute gives, else the managed name with the prefix of its library: "AecsDb"
    // for Autodesk.Aec.Structural.*, "AecDb" for the rest of Autodesk.Aec.*, "AcDb" for AutoCAD's.
    public sealed class RXClass
    {
        private static readonly Dictionary<Type, RXClass> s_classes = new Dictionary<Type, RXClass>();

        private RXClass(Type type)
        {
            Type = type;
            var wrapper = (WrapperAttribute)Attribute.GetCustomAttribute(type, typeof(WrapperAttribute), false);
            var space = type.Namespace ?? string.Empty;
            Name = wrapper != null ? wrapper.ClassName
                : (space.StartsWith("Autodesk.Aec.Structural") ? "AecsDb" : space.StartsWith("Autodesk.Aec") ? "AecDb" : "AcDb") + type.Name;
        }

        internal static RXClass ForType(Type type)
        {
            lock (s_classes)
            {
                RXClass rxClass;
                if (!s_classes.TryGetValue(type, out rxClass))
                    s_classes[type] = rxClass = new RXClass(type);
                return rxClass;
            }
        }

        internal Type Type { get; }

        public string Name { get; }

        /// <summary>
        /// This stub gives the class name in upper case, e.g. ACDBLINE. AutoCAD gives the class's
        /// own DXF name, such as LINE for AcDbLine.
        /// </summary>
        public string DxfName => Name.ToUpperInvariant();

        public RXClass MyParent => Type.BaseType != null && typeof(RXObject).IsAssignableFrom(Type.BaseType) ? ForType(Type.BaseType) : null;

        public bool IsDerivedFrom(RXClass other)
        {
            return other != null && other.Type.IsAssignableFrom(Type);
        }

        // A new object of the class, or null for an abstract one.
        public RXObject Create()
        {
            return Type.IsAbstract ? null : (RXObject)Activator.CreateInstance(Type, true);
        }

        public override string ToString() { return Name; }
    }

    [Flags]
    public enum CommandFlags
    {
        Modal = 0,
        Transparent = 1,
        UsePickSet = 2,
        Redraw = 4,
        NoPerspective = 8,
        NoMultiple = 16,
        NoTileMode = 32,
        NoPaperSpace = 64,
        NoOem = 256,
        Undefined = 512,
        InProgress = 1024,
        Defun = 2048,
        NoNewStack = 65536,
        NoInternalLock = 131072,
        DocReadLock = 524288,
        DocExclusiveLock = 1048576,
        Session = 2097152,
        Interruptible = 4194304,
        NoHistory = 8388608,
        NoUndoMarker = 16777216,
        NoBlockEditor = 33554432
    }

    // Marks a method as the command of the given name; AutoCAD finds these when it loads the plug-in.
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags)
        {
            GroupName = groupName;
            GlobalName = globalName;
            LocalizedNameId = localizedNameId;
            Flags = flags;
        }

        public string GroupName { get; }

        public string GlobalName { get; }

        public string LocalizedNameId { get; }

        public CommandFlags Flags { get; }
    }

    // A plug-in: AutoCAD calls Initialize when it loads it and Terminate when it quits.
    public interface IExtensionApplication
    {
        void Initialize();

        void Terminate();
    }
}
