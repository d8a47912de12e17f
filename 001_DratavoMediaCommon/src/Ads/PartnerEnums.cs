using System;

namespace Dratavo.Media.Common.Ads
{
	/// <summary>An ad partner.</summary>
	public enum AdPartner
	{
		/// <summary>DFP Partner.</summary>
		Dfp,
		/// <summary>IndexExchange Partner.</summary>
		IndexExchange,
		/// <summary>MoPub Partner.</summary>
		MoPub,
		/// <summary>Facebook partner.</summary>
		Facebook
	}

	/// <summary>Enum for ad serving types</summary>
	public enum AdSlot
	{
		/// <summary>Banner Ad View</summary>
		Banner,
		/// <summary>In-Content Ad View</summary>
		InContent,
		/// <summary>Native Ad View</summary>
		Native,
		/// <summary>Above the fold Ad View</summary>
		ATF,
		/// <summary>Below the fold Ad View</summary>
		BTF,
		/// <summary>Interstitial Ad View</summary>
		INT,
		/// <summary>First MPU Ad View</summary>
		Mpu1,
		/// <summary>Second MPU Ad View</summary>
		Mpu2,
		/// <summary>Body Ad View</summary>
		Body,
		/// <summary>Leaderboard Ad View</summary>
		Leaderboard,
		/// <summary>Interstitial Ad</summary>
		Interstitial
	}
}
