/*
 * Message object serialized to XML, carrying a connection ID, a type, optional payload bytes and
 * text, log details and a quick script. Properties equal to their declared defaults, and members
 * whose ShouldSerialize method returns false, are left out of the XML, so LogInfo is written only
 * for log messages and QuickScript only when relevant. Setting ServerUtcDateTime records how far
 * the server clock is ahead of the local one, and SetExpiration stamps an expiry time in UTC.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Obfuscation]
    public class JumpMessage
    {
        /// <summary>
        /// Details of a logged connection session nested in the message. The values its constructor
        /// sets match the DefaultValue attributes, so a fresh instance writes none of them, and the
        /// nullable times are written only once set.
        /// </summary>
        [Obfuscation]
        public class LogInformation
        {
            public LogInformation()
            {
                Comment = string.Empty;
                DataSourceID = string.Empty;
                Message = string.Empty;
                Prompt = string.Empty;
                ClosePrompt = string.Empty;
                ResultID = string.Empty;
                OpenConnectionMode = OpenConnectionMode.Normal;
                JumpLogType = JumpLogType.Direct;
            }

            [DefaultValue(null)]
            public int? ActiveTime { get; set; }

            [DefaultValue("")]
            public string ClosePrompt { get; set; }

            [DefaultValue("")]
            public string Comment { get; set; }

            /// <summary>
            /// Guid properties here have no DefaultValue or ShouldSerialize, so they are written
            /// even when empty.
            /// </summary>
            public Guid ConnectionID { get; set; }

            [DefaultValue("")]
            public string DataSourceID { get; set; }

            [DefaultValue("")]
            public string RepositoryID { get; set; }

            public DateTime? EndDateTime { get; set; }

            public DateTime? EndDateTimeUtc { get; set; }

            [DefaultValue(false)]
            public bool IsEmbedded { get; set; }

            [DefaultValue(JumpLogType.Direct)]
            public JumpLogType JumpLogType { get; set; }

            [DefaultValue("")]
            public string Message { get; set; }

            [DefaultValue(OpenConnectionMode.Normal)]
            public OpenConnectionMode OpenConnectionMode { get; set; }

            public Guid ParentConnectionID { get; set; }

            [DefaultValue("")]
            public string Prompt { get; set; }

            [DefaultValue("")]
            public string ResultID { get; set; }

            public DateTime? StartDateTime { get; set; }

            public DateTime? StartDateTimeUtc { get; set; }

            [DefaultValue(false)]
            public bool SupportClose { get; set; }

            /// <summary>
            /// XmlSerializer finds these ShouldSerialize methods by name; each keeps an unset
            /// nullable value out of the XML.
            /// </summary>
            public bool ShouldSerializeActiveTime()
            {
                return ActiveTime != null;
            }

            public bool ShouldSerializeEndDateTime()
            {
                return EndDateTime != null;
            }

            public bool ShouldSerializeEndDateTimeUtc()
            {
                return EndDateTimeUtc != null;
            }

            public bool ShouldSerializeStartDateTime()
            {
                return StartDateTime != null;
            }

            public bool ShouldSerializeStartDateTimeUtc()
            {
                return StartDateTimeUtc != null;
            }
        }

        /// <summary>
        /// Backing field for ServerUtcDateTime, whose setter also updates TimeSpan.
        /// </summary>
        private DateTime? serverUtcDateTime;

        /// <summary>
        /// Each new message gets a fresh JumpID; ShowWaitDialog starts true to match its
        /// DefaultValue, and LogInfo and QuickScript start non-null.
        /// </summary>
        public JumpMessage()
        {
            Message = string.Empty;
            JumpID = Guid.NewGuid();
            ConnectionID = Guid.Empty;
            Type = JumpMessageType.None;
            LogInfo = new LogInformation();
            QuickScript = new QuickScriptMessage();
            Serial = string.Empty;
            ShowWaitDialog = true;
        }

        public Guid ConnectionID { get; set; }

        [DefaultValue(null)]
        public byte[] Data { get; set; }

        public Guid JumpID { get; set; }

        public DateTime? LocalDateTimeUtc { get; set; }

        public LogInformation LogInfo { get; set; }

        [DefaultValue("")]
        public string Message { get; set; }

        public DateTime? MessageExpiresUtc { get; set; }

        public QuickScriptMessage QuickScript { get; set; }

        [DefaultValue("")]
        public string Serial { get; set; }

        public DateTime? ServerUtcDateTime
        {
            get
            {
                return serverUtcDateTime;
            }
            set
            {
                if (value != null)
                {
                    // Server time minus the local UTC now at the moment of setting: a server value
                    // of 12:00:05 set at local 12:00:00 gives +5 s. The offset is fixed then and
                    // not recomputed on later reads.
                    TimeSpan = value.Value - DateTime.UtcNow;
                }
                else
                {
                    TimeSpan = TimeSpan.Zero;
                }
                serverUtcDateTime = value;
            }
        }

        /// <summary>
        /// Not serialized; it is rebuilt through the ServerUtcDateTime setter when that property is
        /// read back from XML.
        /// </summary>
        [XmlIgnore]
        public TimeSpan TimeSpan { get; private set; }

        [DefaultValue(JumpMessageType.None)]
        public JumpMessageType Type { get; set; }

        [DefaultValue(true)]
        public bool ShowWaitDialog { get; set; }

        /// <summary>
        /// Carbonite messages never get an expiry, and a zero span leaves any existing expiry
        /// untouched; otherwise the message expires that span after the current UTC time, e.g. 30 s
        /// gives now plus 30 s.
        /// </summary>
        public void SetExpiration(TimeSpan timeSpan)
        {
	        if (Type == JumpMessageType.Carbonite)
	        {
		        return;
	        }

            if (timeSpan == TimeSpan.Zero)
            {
                return;
            }

            MessageExpiresUtc = DateTime.UtcNow.AddMilliseconds(timeSpan.TotalMilliseconds);
        }

        public bool ShouldSerializeConnectionID()
        {
            return ConnectionID != Guid.Empty;
        }

        public bool ShouldSerializeJumpID()
        {
            return JumpID != Guid.Empty;
        }

        public bool ShouldSerializeLocalDateTimeUtc()
        {
            return LocalDateTimeUtc != null;
        }

        /// <summary>
        /// LogInfo is written only for Log messages, whatever it contains.
        /// </summary>
        public bool ShouldSerializeLogInfo()
        {
            return Type == JumpMessageType.Log;
        }

        public bool ShouldSerializeMessageExpiresUtc()
        {
            return MessageExpiresUtc != null;
        }

        /// <summary>
        /// QuickScript is written for QuickScript messages, or for any type once its command line
        /// is non-empty.
        /// </summary>
        public bool ShouldSerializeQuickScript()
        {
            return Type == JumpMessageType.QuickScript || (QuickScript != null && !string.IsNullOrEmpty(QuickScript.CommandLine));
        }

        public bool ShouldSerializeServerUtcDateTime()
        {
            return ServerUtcDateTime != null;
        }
    }
}
