/*
 * Three queue statuses, where Results is another name for Abnormal, value 1.
 */
namespace GalraNo.Contract.Mobile.ProviderApprovalQueue
{
	public enum QueueItemStatus
	{
		Pending = 0,
		Abnormal = 1,
		Rejected = 2,
		Results = Abnormal,
	}
}
