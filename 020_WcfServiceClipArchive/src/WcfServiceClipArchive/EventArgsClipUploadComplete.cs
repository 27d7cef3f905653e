/*
 * Read-only event data holding one clip's Guid, which only code in this assembly can create.
 */
using System;

namespace WcfServiceClipArchive
{
	public class EventArgsClipUploadComplete
	{
		private Guid m_ClipId;

		internal EventArgsClipUploadComplete(Guid _ClipId)
		{
			m_ClipId = _ClipId;
		}

		public Guid ClipId
		{
			get
			{
				return m_ClipId;
			}
		}
	}

}
