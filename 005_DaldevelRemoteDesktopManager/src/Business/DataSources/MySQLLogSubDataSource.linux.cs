/*
 * Overrides DatabaseLogSubDataSource's capability flags for the MySQL log source: every flag is
 * true except UseLegacyDeleteHistoryMethods, which is false.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
	public class MySQLLogSubDataSource : DatabaseLogSubDataSource
	{
		public override bool UseLegacyDeleteHistoryMethods => false;
        public override bool IsAdministrationLogSupported => true;

        public override bool IsSessionRecordingSupported => true;
        public override bool IsSupported => true;
		
		public override bool IsTicketNumberSupported => true;
		public override bool IsVersionHistoryDeleteSupported => true;
        public override bool IsVersionHistorySupported => true;
        
		/// <summary>
		/// Yields null when Parent is not a MySQLConnectionDataSource, because the as cast does not
		/// throw.
		/// </summary>
		protected MySQLConnectionDataSource DataSource => Parent as MySQLConnectionDataSource;
	}
}
