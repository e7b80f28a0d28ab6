/*
 * Owner filter values as plain strings: self, AWS Marketplace, AWS, or every owner.
 */
namespace Daldevel.RemoteDesktopManager.Business.Aws
{
	public class AwsConsts
	{
		public const string OwnerSelf = "self";
		public const string OwnerAwsMarketplace = "awsmarketplace";
		public const string OwnerAws = "aws";
		public const string OwnerAll = "all";
		
	}
}
