using System;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
	/// <summary>
	/// Disable the setting of control states. Useful when modifying many entries.
	/// </summary>
	public class SetControlStatesDisabler : IDisposable
	{
		private bool shouldSetControlStates;

		/// <summary>
		/// Initializes a new instance of the <see cref="Daldevel.RemoteDesktopManager.Business.SetControlStatesDisabler"/> class.
		/// </summary>
		/// <param name="shouldSetControlStates">If true, set control states after the end of the Using statement regardless of how many calls of this class was made after. If false, never set control state. Default is true.</param>
		public SetControlStatesDisabler(bool shouldSetControlStates = true)
		{
			this.shouldSetControlStates = shouldSetControlStates;
			// Control state updates stay off until Dispose, so use this in a using block around
			// bulk changes.
			UIService.DisableSetControlStates();
		}

		public void Dispose()
		{
			// Passes the flag on so the service decides whether to set control states now;
			// constructing it without disposing leaves updates off.
			UIService.EnableSetControlStates(shouldSetControlStates);
		}
	}
}
