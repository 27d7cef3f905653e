/*
 * Carries the data for two camera notifications: one identifies only the camera by its Guid, the
 * other also carries the camera's new data path state from the _calnoTo enum. Both take their
 * values in the constructor and expose them through read-only properties.
 */
using System;
using _calnoTo;

namespace SharpSlider {

	#region LiveImageAvailable

	internal class LiveImageAvailableEventArgs : EventArgs {

		private Guid m_CameraId = Guid.Empty;

		public LiveImageAvailableEventArgs(Guid _CameraId) {
			m_CameraId = _CameraId;
		}

		public Guid CameraId {
			get { return m_CameraId; }
		}
	}

	#endregion

	#region DataPathStateChanged

	internal class DataPathStateChangedEventArgs : EventArgs {

		private _calnoTo.Camera.enumCameraDataPathState m_DataPathState;
		private Guid m_CameraId = Guid.Empty;

		public DataPathStateChangedEventArgs(Guid _CameraId, _calnoTo.Camera.enumCameraDataPathState _DataPathState) {
			m_CameraId = _CameraId;
			m_DataPathState = _DataPathState;
		}

		public Guid CameraId {
			get { return m_CameraId; }
		}

		public _calnoTo.Camera.enumCameraDataPathState DataPathState {
			get { return m_DataPathState; }
		}
	}

	#endregion
}
