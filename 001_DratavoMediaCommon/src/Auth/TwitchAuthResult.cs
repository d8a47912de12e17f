/*
 * Access-token response; Status is matched against these constants, and Token is saved only when
 * it equals StatusSuccess.
 */
namespace Dratavo.Media.Common.Auth
{
	public class TwitchAuthResult
	{
		public static readonly string StatusSuccess = "Success";
		public static readonly string StatusInvalidAccessToken = "InvalidAccessToken";
		public static readonly string StatusTwitchUserNotFound = "TwitchUserNotFound";

		public TwitchAuthResult()
		{
		}

		public string Status { get; set; }
		public string Token { get; set; }
	}
}
