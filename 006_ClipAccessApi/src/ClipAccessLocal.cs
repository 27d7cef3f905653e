/*
 * Manages a clip file through a memory-mapped view and runs a background reformat worker that
 * copies it into a second ClipAccessLocal instance. m_RC_Init creates six auto-reset events and
 * starts a below-normal-priority thread that waits on them; signalling index 0 to 5 runs source
 * init, destination init, transfer, abort, completion or exit. Each step hands on to the next by
 * setting another event, and every failure goes through m_RC_CompleteError, which records the
 * status and signals completion. Dispose and the finalizer both end in m_RC_Release, which aborts
 * an unfinished reformat, signals exit and joins the thread.
 */
namespace ClipAccessApi {
	public partial class ClipAccessLocal : IAccessImage, IReformat, IReadImage, IWriteImage, IClipXml, System.IDisposable {
		private ReformatPercentCompleteEventHandler m_OnReformatPercentComplete;
		private ReformatCompleteEventHandler m_OnReformatComplete;
		private string m_sFileName;
		private string m_sFilePath;
		private string m_sMMFile;
		private ushort m_OpenFlags;
		/// <summary>
		/// Handles of the clip file and its file mapping; every view in this class is mapped from
		/// m_hMMFile.
		/// </summary>
		private unsafe void* m_hFile;
		private unsafe void* m_hMMFile;
		private uint m_MMPageSizeInBytes;
		private uint m_SizeMHdr;
		private uint m_SizeIHdr;
		private uint m_NextIndex;
		private uint m_ImageCount;
		private uint m_MaxImageSize;
		private ulong m_DataSizeInBytes;
		private ulong m_HdrSizeInBytes;
		private ulong m_TotalSizeInBytes;
		private ulong m_BOILocation;
		private int m_PixelType;
		private ushort m_MaxImageWidth;
		private ushort m_MaxImageHeight;
		private int m_bXmlChangeFlag;
		private uint m_XmlDataSizeInBytes;
		private ulong m_XmlAreaSizeInBytes;
		private XmlTreeLib.XmlTree m_XmlTree;
		private bool m_Reformatting;
		private bool m_ReformatAbort;
		/// <summary>
		/// Outcome of the current reformat, set to Unknown by m_RC_Init, to Abort or an error by
		/// the abort and error steps; m_RC_Release skips the abort only when it reads Complete.
		/// </summary>
		private _calnoTo.Clip.enumClipStatus m_RefStatus;
		private double m_RefVersion;
		/// <summary>
		/// The m_Ref fields describe the clip being produced by a reformat; m_RC_DestInit reads
		/// them to build the CLIP_Create passed to m_ReformatCtrl.
		/// </summary>
		private ushort m_RefSizeMHdr;
		private ushort m_RefSizeIHdr;
		private string m_RefFileName;
		private string m_RefFilePath;
		private string m_MMRefFile;
		private uint m_RefImageCount;
		private ulong m_RefDataSizeInBytes;
		private uint m_RefMaxImageSize;
		private _calnoTo.Images.enumPixelFormat m_RefPixelType;
		private ushort m_RefFlags;
		private ushort m_RefImageMaxWidth;
		private ushort m_RefImageMaxHeight;
		private long m_RefSize;
		private int m_RefOptimizeSize;
		/// <summary>
		/// Destination instance of a reformat: m_RC_DestInit creates the new clip by calling
		/// IAI_SourceCreate on it, not on this object.
		/// </summary>
		private ClipAccessLocal m_ReformatCtrl;
		private uint m_ReformatImageIndex;
		private uint m_ReformatPercentageComplete;
		private byte[] m_pReformatImageArray;
		private System.Threading.Thread m_ReformatThread;
		/// <summary>
		/// Six events; the array index is the step number dispatched by t_ReformatThread.
		/// </summary>
		private System.Threading.AutoResetEvent[] m_ReformatWO;
		private HindsightImageConverterAPI.HindsightImageConvert m_pHindsightImageConvert;
		private uint m_DiagTickCount;
		public event ReformatPercentCompleteEventHandler OnReformatPercentCompleteHandler {
			// Synchronized add and remove lock on this instance, so concurrent subscriptions do
			// not lose each other's Delegate.Combine result.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				m_OnReformatPercentComplete = (ReformatPercentCompleteEventHandler)System.Delegate.Combine(m_OnReformatPercentComplete, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				m_OnReformatPercentComplete = (ReformatPercentCompleteEventHandler)System.Delegate.Remove(m_OnReformatPercentComplete, value);
			}
		}
		[System.Runtime.CompilerServices.SpecialName]
		protected void raise_OnReformatPercentCompleteHandler(object value0, _calnoTo.Clip.ReformatPercentCompleteEventArgs value1) {
			ReformatPercentCompleteEventHandler handler = null;
			// The delegate is read once into a local, so a remove on another thread between the
			// null check and the call cannot leave a null to invoke.
			handler = m_OnReformatPercentComplete;
			if (handler != null) {
				handler(value0, value1);
			}
		}
		public event ReformatCompleteEventHandler OnReformatCompleteHandler {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				m_OnReformatComplete = (ReformatCompleteEventHandler)System.Delegate.Combine(m_OnReformatComplete, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				m_OnReformatComplete = (ReformatCompleteEventHandler)System.Delegate.Remove(m_OnReformatComplete, value);
			}
		}
		[System.Runtime.CompilerServices.SpecialName]
		protected void raise_OnReformatCompleteHandler(object value0, _calnoTo.Clip.ReformatCompleteEventArgs value1) {
			ReformatCompleteEventHandler handler = null;
			handler = m_OnReformatComplete;
			if (handler != null) {
				handler(value0, value1);
			}
		}
		private void m_DisposeManaged() {
			m_DisposeUnmanaged();
		}
		private void m_DisposeUnmanaged() {
			object[] leaveArgs;
			object[] enterArgs = new object[0];
			// Runs for both Dispose(true) and the finalizer, so the thread shutdown in
			// m_RC_Release can happen on the finalizer thread.
			m_DebugPrint("!ClipAccessLocal() ENTER", enterArgs);
			m_RC_Release();
			leaveArgs = new object[0];
			m_DebugPrint("!ClipAccessLocal() LEAVE", leaveArgs);
		}
		private void e_ReformatPercentComplete(object _Param) {
			// The argument arrives as object and is cast; any other type throws
			// InvalidCastException here.
			raise_OnReformatPercentCompleteHandler(this, (_calnoTo.Clip.ReformatPercentCompleteEventArgs)_Param);
		}
		private void e_ReformatComplete(object _Param) {
			raise_OnReformatCompleteHandler(this, (_calnoTo.Clip.ReformatCompleteEventArgs)_Param);
		}
		/// <summary>
		/// U1 marshals the bool as a single byte for interop callers.
		/// </summary>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public virtual bool IReformat_IsReformatting() {
			bool reformatting = m_Reformatting;
			return reformatting;
		}
		private void m_DebugPrint(string sFormat, params object[] Args) {
			string line;
			string message = null;
			line = null;
			// Args must cover every placeholder in sFormat or string.Format throws
			// FormatException.
			message = string.Format(sFormat, Args);
			line = string.Format("ClipAccessApi[{0}]: {1}", m_sFileName, message);
			System.Diagnostics.Trace.WriteLine(line);
		}
		private unsafe sClipMasterHdr* m_GetMasterHdr(int DesiredAccess) {
			// Maps only the first 56 bytes of the mapping from offset 0; the caller owns the view
			// and must pass it to UnmapViewOfFile, and a null result means the mapping failed.
			sClipMasterHdr* pMHdr = (sClipMasterHdr*)Kernel32.MapViewOfFile(m_hMMFile, (uint)DesiredAccess, 0u, 0u, 56uL);
			return pMHdr;
		}
		private unsafe int m_GetOffsetImage(sClipMasterHdr* pMHdr, uint CurrentImage, int ImageOffset, uint* OffsetImage) {
			int result;
			// Example: CurrentImage 5 with ImageOffset -7 gives -2, so 2 is returned and
			// *OffsetImage is left unchanged; with ImageOffset 3 the index 8 is written only if
			// m_IsImageInBuffer returns 0.
			int offsetIndex = (int)CurrentImage + ImageOffset;
			if (offsetIndex >= 0) {
				result = m_IsImageInBuffer(pMHdr, (uint)offsetIndex);
				if (result == 0) {
					*OffsetImage = (uint)offsetIndex;
				}
			} else {
				result = 2;
			}
			return result;
		}
		private unsafe uint m_GetLocationOffsets(long LocationOffset, long* PageOffset, ushort* ImageOffset) {
			// Integer division rounds down to the page start; m_MMPageSizeInBytes must be nonzero.
			// Example: page size 4096 and offset 10000 give page 2, PageOffset 8192, ImageOffset
			// 1808. The remainder fits the ushort only while the page size is at most 65536.
			long pageIndex = LocationOffset / m_MMPageSizeInBytes;
			*PageOffset = pageIndex * m_MMPageSizeInBytes;
			*ImageOffset = (ushort)(LocationOffset - *PageOffset);
			return (uint)pageIndex;
		}
		private int m_XmlCreateNewData() {
			int result = 0;
			if (m_XmlTree != null) {
				// Rebuilds the tree from scratch from the current image count and maximum size,
				// and sets the change flag; returns 1, or 0 with nothing done when no tree exists.
				m_XmlTree.Clear();
				m_XmlTree.CreateFolder("\\Properties\\Details");
				m_XmlTree.SetVariant("\\", "Version", new ManagedVariant.Variant("1.0"));
				m_XmlTree.SetVariant("\\Properties\\Details", "NumFrames", new ManagedVariant.Variant(m_ImageCount));
				m_XmlTree.SetVariant("\\Properties\\Details", "Width", new ManagedVariant.Variant((uint)m_MaxImageWidth));
				m_XmlTree.SetVariant("\\Properties\\Details", "Height", new ManagedVariant.Variant((uint)m_MaxImageHeight));
				m_bXmlChangeFlag = 1;
				result = 1;
			}
			return result;
		}
		private void m_RC_Init() {
			object[] args;
			object error;
			System.Threading.ThreadStart threadStart = null;
			error = null;
			try {
				// Events start non-signalled, so the thread started below blocks in WaitAny until
				// a step is requested.
				m_ReformatWO = new System.Threading.AutoResetEvent[6];
				m_ReformatWO[0] = new System.Threading.AutoResetEvent(false);
				m_ReformatWO[1] = new System.Threading.AutoResetEvent(false);
				m_ReformatWO[2] = new System.Threading.AutoResetEvent(false);
				m_ReformatWO[3] = new System.Threading.AutoResetEvent(false);
				m_ReformatWO[4] = new System.Threading.AutoResetEvent(false);
				m_ReformatWO[5] = new System.Threading.AutoResetEvent(false);
				threadStart = new System.Threading.ThreadStart(t_ReformatThread);
				m_ReformatThread = new System.Threading.Thread(threadStart);
				m_ReformatThread.Priority = System.Threading.ThreadPriority.BelowNormal;
				m_ReformatThread.Start();
				m_RefStatus = _calnoTo.Clip.enumClipStatus.Unknown;
				m_ReformatImageIndex = 0u;
				m_ReformatPercentageComplete = 0u;
				// Working buffer of 500000 bytes, allocated once per instance.
				m_pReformatImageArray = new byte[500000];
			} catch (System.Exception ex) {
				// Errors are traced with a beep and not rethrown, so a failed init can leave
				// m_ReformatThread null, which m_RC_Release then treats as nothing to stop.
				error = ex is System.Runtime.CompilerServices.RuntimeWrappedException ? ((System.Runtime.CompilerServices.RuntimeWrappedException)ex).WrappedException : ex;
				Kernel32.Beep(500u, 500u);
				args = new object[1];
				args[0] = error;
				m_DebugPrint("m_RC_Init() *** EXCEPTION ***\nException = {0}", args);
			}
		}
		private void m_RC_Release() {
			object[] args;
			object error = null;
			try {
				object[] leaveArgs;
				object[] enterArgs = new object[0];
				m_DebugPrint("m_RC_Release() ENTER", enterArgs);
				if (m_ReformatThread != null) {
					// A clip that finished reformatting is not aborted. Any other status,
					// including Unknown, goes through IReformat_Abort before shutdown.
					if (m_RefStatus != _calnoTo.Clip.enumClipStatus.Complete) {
						IReformat_Abort();
					}
					// Exit is index 5; WaitAny reports the lowest signalled index, so any pending
					// step signals are handled before the loop sees exit, and Join waits for them.
					m_ReformatWO[5].Set();
					m_ReformatThread.Join();
				}
				leaveArgs = new object[0];
				m_DebugPrint("m_RC_Release() LEAVE", leaveArgs);
			} catch (System.Exception ex) {
				error = ex is System.Runtime.CompilerServices.RuntimeWrappedException ? ((System.Runtime.CompilerServices.RuntimeWrappedException)ex).WrappedException : ex;
				Kernel32.Beep(500u, 500u);
				args = new object[1];
				args[0] = error;
				m_DebugPrint("m_RC_Release() *** EXCEPTION ***\nException = {0}", args);
			}
		}
		private unsafe void m_RC_DestInit() {
			_calnoTo.ReturnCodes.enumRetCodes retCode;
			sClipMasterHdr* pMHdr;
			object error;
			_calnoTo.Clip.CLIP_Create clipCreate = null;
			error = null;
			try {
				if (!m_ReformatAbort) {
					// The header is mapped with access value 4 and read only; its first 8 bytes
					// are taken as the clip version.
					pMHdr = m_GetMasterHdr(4);
					if (pMHdr != null) {
						// Only version 10 is accepted; any other version ends the reformat with
						// ErrorGeneral.
						m_RefVersion = *(double*)pMHdr;
						if (m_RefVersion == 10d) {
							retCode = m_ReformatCreateProps10_0();
							if (retCode == _calnoTo.ReturnCodes.enumRetCodes.Success) {
								clipCreate = new _calnoTo.Clip.CLIP_Create(m_RefFileName, m_RefFilePath, _calnoTo.Clip.enumClipFlags.None, m_RefImageCount, m_RefDataSizeInBytes, m_RefPixelType, (int)m_RefImageMaxWidth, (int)m_RefImageMaxHeight, m_RefMaxImageSize);
								retCode = m_ReformatCtrl.IAI_SourceCreate(clipCreate);
								if (retCode == _calnoTo.ReturnCodes.enumRetCodes.Success) {
									// Setting event 2 chains straight into m_RC_DestTransfer on
									// this same worker thread.
									m_ReformatWO[2].Set();
								} else {
									m_RC_CompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, "m_RC_DestInit()");
								}
							} else {
								m_RC_CompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, "m_RC_DestInit()");
							}
						} else {
							m_RC_CompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, "m_RC_DestInit()");
						}
						// Unmapped after the version branch, so the view is released on success
						// and on the error paths that follow the version read.
						Kernel32.UnmapViewOfFile(pMHdr);
					} else {
						m_RC_CompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, "m_RC_DestInit()");
					}
				}
			} catch (System.Exception ex) {
				error = ex is System.Runtime.CompilerServices.RuntimeWrappedException ? ((System.Runtime.CompilerServices.RuntimeWrappedException)ex).WrappedException : ex;
				Kernel32.Beep(500u, 500u);
				m_RC_CompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, string.Format("m_RC_DestInit() *** EXCEPTION ***\nException = {0}", error));
			}
		}
		private void m_RC_Abort() {
			object[] args;
			object error = null;
			try {
				// Percentage is forced to 100 and event 4 is set so the completion step runs next
				// with the Abort status.
				m_RefStatus = _calnoTo.Clip.enumClipStatus.Abort;
				m_ReformatPercentageComplete = 100u;
				m_RefOptimizeSize = 0;
				args = new object[1];
				args[0] = m_RefStatus.ToString();
				m_DebugPrint("m_RC_Abort() called clip status = {0}", args);
				m_ReformatWO[4].Set();
			} catch (System.Exception ex) {
				error = ex is System.Runtime.CompilerServices.RuntimeWrappedException ? ((System.Runtime.CompilerServices.RuntimeWrappedException)ex).WrappedException : ex;
				Kernel32.Beep(500u, 500u);
				m_RC_CompleteError(_calnoTo.Clip.enumClipStatus.ErrorGeneral, string.Format("m_RC_Abort() *** EXCEPTION ***\nException = {0}", error));
			}
		}
		/// <summary>
		/// Common failure exit for the reformat steps: records the given status, reports 100
		/// percent and signals completion, the same way the abort step ends.
		/// </summary>
		private void m_RC_CompleteError(_calnoTo.Clip.enumClipStatus _RefStatus, string _ErrorString) {
			object[] args = new object[1];
			args[0] = _ErrorString;
			m_DebugPrint("m_RC_CompleteError() Error = {0}", args);
			m_RefStatus = _RefStatus;
			m_ReformatPercentageComplete = 100u;
			m_ReformatWO[4].Set();
		}
		private unsafe sbyte* m_ReformatGetMasterHdr(int _DesiredAccess, uint _Size) {
			// Same as m_GetMasterHdr but maps a caller-chosen number of bytes and returns them as
			// raw sbyte; the caller must unmap the view.
			sbyte* pMHdr = (sbyte*)Kernel32.MapViewOfFile(m_hMMFile, (uint)_DesiredAccess, 0u, 0u, _Size);
			return pMHdr;
		}
		private void t_ReformatThread() {
			int signaled;
			bool exit = false;
			while (!exit) {
				// AutoResetEvent resets itself when WaitAny returns it, so each Set runs its step
				// once; the steps run one at a time on this thread.
				signaled = System.Threading.WaitHandle.WaitAny(m_ReformatWO);
				if (signaled == 0) {
					m_RC_SrcInit();
				} else if (signaled == 1) {
					m_RC_DestInit();
				} else if (signaled == 2) {
					m_RC_DestTransfer();
				} else if (signaled == 3) {
					m_RC_Abort();
				} else if (signaled == 4) {
					m_RC_Complete();
				} else if (signaled == 5) {
					exit = true;
				}
			}
		}
		protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
			// Both branches reach m_DisposeUnmanaged, so explicit disposal and finalization do the
			// same release work.
			if (disposing == false) {
				m_DisposeUnmanaged();
			} else {
				m_DisposeManaged();
			}
		}
		public void Dispose() {
			Dispose(true);
			// Stops the finalizer from running the release a second time after an explicit
			// Dispose.
			System.GC.SuppressFinalize(this);
		}
		~ClipAccessLocal() {
			Dispose(false);
		}
	}
}
