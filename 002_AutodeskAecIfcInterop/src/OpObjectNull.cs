/*
 * Wraps a product for import and export, but neither method converts anything; both only write log
 * messages. Export sends one debug, one warning and one error message, then raises an exception
 * that it catches and logs itself. In both methods the finally block logs completion and dumps the
 * message stack.
 */
using System;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Common;

namespace Autodesk.Aec.Ifc.Interop
{
	class OpObjectNull : OpProductBase
	{
		public OpObjectNull(ObjectId id, Matrix3d transformation) : base(id, transformation)
		{
			OpLogger.LogAppDebug(this, "OpObjectNull export constructor");
		}

		public OpObjectNull(FwProductBase obj) : base(obj)
		{
			OpLogger.LogAppDebug(this, "OpObjectNull import constructor");
		}

		public override string ToString()
		{
			return "OpObjectNull";
		}

		public override void Export(bool generateFwObject)
		{
			try
			{
				OpLogger.LogAppDebug(this, "Export started");
                OpLogger.LogAppWarning(this, "This is a simulated warning");
				OpLogger.LogAppError(this, "This is a simulated error");
				// The catch below logs this exception and returns, so Export never passes it on to
				// its caller.
				throw new Exception("This is a simulated exception");
			}
			catch (Exception ex)
			{
				OpLogger.LogAppException(this, ex);
                return;
			}
			finally
			{
				// This runs after the catch's return as well, so the finish message and the stack
				// dump happen on every path.
				OpLogger.LogAppDebug(this, "Export finished");
				AppLogger.DumpMessageStack();
			}
		}

		public override void Import()
		{
			try
			{
				OpLogger.LogAppDebug(this, "Import started");
				// The finally block still runs after this return.
				return;
			}
			catch (Exception ex)
			{
                OpLogger.LogAppException(this, ex);
				return;
			}

			finally
			{
				OpLogger.LogAppDebug(this, "Import finished");
				AppLogger.DumpMessageStack();
			}
		}
	}
}
