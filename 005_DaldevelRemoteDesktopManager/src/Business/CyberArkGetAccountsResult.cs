/*
 * A CyberArk account query result: a count and the account list.
 */
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class CyberArkGetAccountsResult
	{
		public int AccountCount { get; set; }
		public List<CyberArkAccount> Accounts { get; set; }
    }
}
