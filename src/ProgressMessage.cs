using System;

namespace VaultClientOperationsLib
{
	/// <summary>
	/// A timestamped message of a given level, as written to a MessagesTextBox.
	/// </summary>
	public class ProgressMessage
	{
		/// <summary>
		/// How serious a message is.
		/// </summary>
		public enum MessageLevel
		{
			info, warning, error
		}

		private DateTime _when;
		private MessageLevel _level;
		private string _message;

		/// <summary>
		/// Creates a message stamped with the current time.
		/// </summary>
		/// <param name="level">the level of the message</param>
		/// <param name="message">the text of the message</param>
		public ProgressMessage(MessageLevel level, string message)
		{
			_when = DateTime.Now;
			_level = level;
			_message = message;
		}

		public DateTime When
		{
			get {return _when;}
		}

		public MessageLevel Level
		{
			get {return _level;}
		}

		public string Message
		{
			get {return _message;}
		}
	}
}
