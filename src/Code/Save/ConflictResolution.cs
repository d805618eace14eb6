using System;

namespace Rebar.Saving
{
	public struct ConflictResolution {
		public ConflictResolutionType Type;
		public string NewData;

		/// <summary>
		/// Signal that the normal sync process should be canceled. Generally, the
		/// conflict-handling code should either trigger some asynchronous user
		/// interaction that will result in one of the other types, or add some
		/// data that will resolve the conflict.
		/// </summary>
		/// <value>The cancel resolution.</value>
		public static ConflictResolution CancelResolution { get { 
				return new ConflictResolution() {
					Type = ConflictResolutionType.Cancel,
					NewData = null,
				};
			}
		}

		/// <summary>
		/// Go with the attached (local) data as the resolution.
		/// </summary>
		/// <value>The local resolution.</value>
		public static ConflictResolution LocalResolution {get {
				return new ConflictResolution () {
						Type = ConflictResolutionType.Local,
						NewData = null,
					};
			}
		}

		/// <summary>
		/// Go with the cloud data as the resolution.
		/// </summary>
		/// <value>The remote resolution.</value>
		public static ConflictResolution RemoteResolution {get {
				return new ConflictResolution () {
						Type = ConflictResolutionType.Remote,
						NewData = null,
					};
			}
		}

		/// <summary>
		/// Resolve the conflict with a new data blob.
		/// </summary>
		/// <returns>The with value.</returns>
		/// <param name="value">Data.</param>
		public static ConflictResolution ResolutionWithValue(string value) {
			return new ConflictResolution () {
					Type = ConflictResolutionType.NewData,
					NewData = value
			};
		}
	}
}
