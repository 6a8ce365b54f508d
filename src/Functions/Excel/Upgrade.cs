/*
 * Holds a serializable upgrade status: whether an upgrade is required, whether to notify about it,
 * and a message. Both flags default to false and the message to an empty string.
 */
using System;

namespace LanbeLio.Excel
{
	[Serializable]
	public class UpdateInfo
	{
		private bool _requireupgrade = false;
		public bool RequireUpgrade
		{
			get { return _requireupgrade; }
			set { _requireupgrade = value; }

		}
		private bool _notifyupgrade = false;
		public bool NotifyUpgrade
		{
			get { return _notifyupgrade; }
			set { _notifyupgrade = value; }
		}

		private string _message = "";
		public string Message
		{
			get { return _message; }
			set { _message = value; }
		}
	}
}
