using System;

namespace Daldevel.RemoteDesktopManager.Managers
{
	/// <summary>
	/// Contains the information to send in an server log (GUI to service)
	/// NOTE: BE VERY VERY CAREFUL if you refactor this class, or if you add/remove properties.
	///		  The GUI-to-Service communication behavior is very sensitive to class changes!
	/// </summary>
	public class LogServerInfo
	{
		#region Prop
		public Guid? ContextID
		{
			get; set;
		}

		public string Message
		{
			get; set;
		}

		public LogMessageCategory MessageCategory
		{
			get; set;
		}
        public LogMessageType MessageType
        {
            get; set;
        }
        public string Title
		{
			get; set;
		}
		#endregion
		#region ctor

		public LogServerInfo(string title, string message, LogMessageCategory logMessageCategory, LogMessageType logMessageType, Guid? contextID = null)
		{
			this.Title = title;
			this.Message = message;
			this.MessageCategory = logMessageCategory;
			this.MessageType = logMessageType;
			this.ContextID = contextID;
		}
		#endregion
	}
}
