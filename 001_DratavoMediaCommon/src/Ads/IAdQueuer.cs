/*
 * Contract for an ad source tagged by slot and vendor, with a priority, that answers RequestAd
 * through its two events.
 */
namespace Dratavo.Media.Common.Ads
{
	public delegate void AdReceivedEvent(string slot, string vendor, object adView);
	public delegate void AdFailedEvent(string slot);

	public interface IAdQueuer
	{
		string SlotTag { get; }
		string VendorTag { get; }
		int Priority { get; }
		event AdReceivedEvent AdReceived;
		event AdFailedEvent AdFailed;
		void RequestAd();
	}
}
