/*
 * Collects per-connection batch results and keeps a running count for each status as they are
 * added. The counts are only updated through Add, so results must go in there for the totals to
 * match.
 */
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class BatchActionResults
	{
		private readonly List<BatchActionResult> results = new List<BatchActionResult>();
		private int errorCount;
		private int skipCount;
		private int successCount;

		public int ErrorCount => errorCount;

        public BatchActionParameter Parameter { get; set; }

		public int ResultCount => results.Count;

		/// <summary>
		/// Builds a new array on every read, so changing the array does not change the stored
		/// results.
		/// </summary>
		public BatchActionResult[] Results => results.ToArray();

		public int SkipCount => skipCount;

		public int SuccessCount => successCount;

		/// <summary>
		/// A status outside Skip, Success and Error is still stored but not counted, so ResultCount
		/// can be larger than the sum of the three counts.
		/// </summary>
		public void Add(BatchActionResult result)
		{
			switch (result.Status)
			{
				case BatchActionResultStatus.Skip:
					skipCount++;
					break;

				case BatchActionResultStatus.Success:
					successCount++;
					break;

				case BatchActionResultStatus.Error:
					errorCount++;
					break;
			}

			results.Add(result);
		}
	}
}
