/*
 * Holds a static launcher flag and finds typed data sources in the configured options list.
 * DvlsDataSource and HubDataSource both call GetDataSource on OptionManager.Options.DataSources at
 * every read, so each read reflects the current options rather than a stored value.
 */
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class LauncherManager 
    {
		#region Prop
		public static bool IsLauncher
        {
              get;
              set;
        } = false;
		#endregion

		#region properties
		public static RDMSConnectionDataSource DvlsDataSource
		{
            get
			{
				return GetDataSource<RDMSConnectionDataSource>(OptionManager.Options.DataSources);
			}
		}

		public static HubConnectionDataSource HubDataSource
		{
			get
			{
				return GetDataSource<HubConnectionDataSource>(OptionManager.Options.DataSources);
			}
		}

		public static bool ShowNavigation
		{
			get
			{
				return false;
			}
		}

		#endregion

		#region method
		/// <summary>
		/// Gets the data source.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="sources">The sources.</param>
		/// <returns></returns>
		public static T GetDataSource<T>(Business.DataSources.BaseConnectionDataSource[] sources) where T : class
		{
			// Returns the first entry in array order that casts to T. If nothing matches, or the
			// array is empty, it returns default(T), which is null because T is constrained to a
			// class.
			foreach (var source in sources)
			{
				T target = source as T;

				if (target != null)
				{
					return target;
				}
			}

			return default(T);
		}

		#endregion
	}
}
