namespace Dratavo.Media.Common.Ads
{
	/// <summary>
	/// The interface for ad providers. This interface is used for loading, disposing, and visibility of ads.
	/// </summary>
	public interface IAdProvider<TAdView>
	{
		/// <summary>
		/// Instructs the delegate to return an ad view for the specific page based on the parameter type.
		/// </summary>
		/// <param name="adview">Adview.</param>
		/// <param name="parameters">Parameters.</param>
		void GetAdView(TAdView adview, object parameters);
	}
}
