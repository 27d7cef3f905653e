// The kernel32 calls that the C++/CLI build of ClipAccessApi made (CreateFile, CreateFileMapping,
// MapViewOfFile, UnmapViewOfFile, CloseHandle, Beep), done with System.IO.MemoryMappedFiles so that
// they also run on Mono. A handle is a GCHandle to the FileStream or MemoryMappedFile behind it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

namespace ClipAccessApi
{
	internal static unsafe class Kernel32
	{
		private const uint FILE_MAP_READ = 4;
		private static readonly Dictionary<IntPtr, MemoryMappedViewAccessor> s_Views = new Dictionary<IntPtr, MemoryMappedViewAccessor>();

		public static void* CreateFile(string _FullFileName, FileMode _Mode)
		{
			return (void*)GCHandle.ToIntPtr(GCHandle.Alloc(new FileStream(_FullFileName, _Mode, FileAccess.ReadWrite, FileShare.ReadWrite)));
		}

		/// <summary>
		/// Maps the whole file; a _Size larger than the file first grows it to that size.
		/// An empty file with no size gives null, as the Win32 call refuses it.
		/// </summary>
		public static void* CreateFileMapping(void* _hFile, ulong _Size)
		{
			FileStream file = (FileStream)GCHandle.FromIntPtr((IntPtr)_hFile).Target;
			if (_Size == 0 && file.Length == 0)
			{
				return null;
			}
			if ((long)_Size > file.Length)
			{
				file.SetLength((long)_Size);
			}
			MemoryMappedFile map = MemoryMappedFile.CreateFromFile(file, null, 0L, MemoryMappedFileAccess.ReadWrite, null, HandleInheritability.None, true);
			return (void*)GCHandle.ToIntPtr(GCHandle.Alloc(map));
		}

		/// <summary>
		/// Returns null when the view cannot be made, as the Win32 call does.
		/// </summary>
		public static void* MapViewOfFile(void* _hMap, uint _DesiredAccess, uint _OffsetHigh, uint _OffsetLow, ulong _NumberOfBytes)
		{
			byte* pView = null;
			try
			{
				MemoryMappedFile map = (MemoryMappedFile)GCHandle.FromIntPtr((IntPtr)_hMap).Target;
				MemoryMappedViewAccessor view = map.CreateViewAccessor(((long)_OffsetHigh << 32) | _OffsetLow, (long)_NumberOfBytes,
					_DesiredAccess == FILE_MAP_READ ? MemoryMappedFileAccess.Read : MemoryMappedFileAccess.ReadWrite);
				view.SafeMemoryMappedViewHandle.AcquirePointer(ref pView);
				pView += view.PointerOffset;
				lock (s_Views)
				{
					s_Views[(IntPtr)pView] = view;
				}
			}
			catch (Exception)
			{
				pView = null;
			}
			return pView;
		}

		public static int UnmapViewOfFile(void* _pView)
		{
			MemoryMappedViewAccessor view;
			lock (s_Views)
			{
				if (!s_Views.TryGetValue((IntPtr)_pView, out view))
				{
					return 0;
				}
				s_Views.Remove((IntPtr)_pView);
			}
			view.SafeMemoryMappedViewHandle.ReleasePointer();
			view.Dispose();
			return 1;
		}

		public static int CloseHandle(void* _Handle)
		{
			GCHandle handle = GCHandle.FromIntPtr((IntPtr)_Handle);
			((IDisposable)handle.Target).Dispose();
			handle.Free();
			return 1;
		}

		/// <summary>
		/// There is no speaker to sound here; every caller traces the exception it beeps for.
		/// </summary>
		public static int Beep(uint _Frequency, uint _Duration)
		{
			return 1;
		}
	}
}
