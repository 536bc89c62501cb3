using System;

namespace Autodesk.Aec.Ifc.Interop.Controllers {
	/// <summary>
	/// The definition of OpDictionaryKeyBase class
	/// All dictionary key classes sit on this base class
	/// Define equals and hashcode functions
	/// </summary>
	public abstract class OpDictionaryKeyBase {
		/// <summary>
		/// The default constructor
		/// </summary>
		public OpDictionaryKeyBase() {

		}

		/// <summary>
		/// Return whether the obj is equal to the current key
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj) {
			return base.Equals(obj);
		}

		/// <summary>
		/// Get the hashcode
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode() {
			return base.GetHashCode();
		}
	}
}
