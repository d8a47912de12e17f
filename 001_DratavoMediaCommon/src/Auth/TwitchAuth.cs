/*
 * Holds Twitch login settings in a singleton and the access token in a static field backed by
 * CrossSettings, so IsLoggedIn survives restarts. Initialize must run before Instance is read. A
 * code taken from the redirect goes through ProcessTwitchCode to RequestAccessToken. That method
 * posts the code in a background task, reads a TwitchAuthResult and lets HandleSuccessResponse
 * decide. Only a Success status reaches SaveAccessToken, which persists the token and refreshes
 * navigation on the main thread. Each outcome of the request that the task handles is reported
 * through Answers.LogLogin.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AnswersKit;
using Dratavo.Media.Common.Helpers;
using Dratavo.Media.Common.ViewModels;
using Newtonsoft.Json;
using Plugin.Settings;

namespace Dratavo.Media.Common.Auth
{
	public class TwitchAuth
	{
		private static TwitchAuth _instance;
		private const string ACCESS_TOKEN_KEY = "TWITCH_ACCESS_TOKEN";

		private string _clientId;
		private string _accessTokenUrl;
		public static string AccessToken;

		private TwitchAuth(ITwitchAuthImpl manager)
		{
			Manager = manager;
		}

		/// <summary>
		/// A repeat call keeps the existing instance but replaces its manager and settings, and
		/// gives State a new GUID.
		/// </summary>
		public static void Initialize(ITwitchAuthImpl manager, string property, string clientId, string redirectUri, string accessTokenUrl, string mergeUrl)
		{
			if (_instance == null)
			{
				_instance = new TwitchAuth(manager);
			}
			else
			{
				Instance.Manager = manager;
			}

			// Reloads the persisted token, so an earlier login counts as logged in.
			AccessToken = CrossSettings.Current.GetValueOrDefault<string>(ACCESS_TOKEN_KEY);

			Instance.PropertyName = property;
			Instance._clientId = clientId;
			Instance.RedirectUri = redirectUri;
			Instance._accessTokenUrl = accessTokenUrl;
			Instance.MergeUrl = mergeUrl;
			Instance.State = Guid.NewGuid().ToString();
		}

		public static TwitchAuth Instance
		{
			get
			{
				// Throws until Initialize has run once.
				if (_instance == null)
					throw new Exception("TwitchAuth is not initialized.");
				return _instance;
			}
		}

		public string State { get; private set; }
		public string PropertyName { get; private set; }
		public string MergeUrl { get; private set; }
		public string RedirectUri { get; private set; }

		public static bool IsLoggedIn => !string.IsNullOrEmpty(AccessToken);

		public ITwitchAuthImpl Manager { get; private set; }

		/// <summary>
		/// Fills {0} with the client id and {1} with the redirect URI.
		/// </summary>
		public string AuthCodeUrl => string.Format(TwitchAuthResources.AuthUrl, _clientId, RedirectUri);

		/// <summary>
		/// Returns true as soon as the token request is started, not when it succeeds; url is used
		/// only in the warning log.
		/// </summary>
		public bool ProcessTwitchCode(string url, string code)
		{
			if (string.IsNullOrEmpty(code))
			{
				var answers = new Dictionary<string, object>
				{
					{ "reason", "Failed to receive Twitch code." }
				};
				Answers.Instance.LogLogin(name: "TwitchLogin", success: false, customAttributes: answers);
				Logger.Warn($"Failed to obtain Twitch Code from URL: {url}");
				return false;
			}

			Logger.Info("Received auth code successfully.");

			Instance.RequestAccessToken(code);
			return true;
		}

		public void RequestAccessToken(string authCode)
		{
			// Runs off the calling thread, so the blocking .Result below does not hold up the
			// caller; exceptions are caught and logged inside the task.
			Task.Run(() => {
				var answers = new Dictionary<string, object>();

				try
				{
					Dictionary<string, string> parameters = new Dictionary<string, string>
					{
						{ "Code", authCode },
					};

					string stringResponse = WebRequestHelper.PostAsync(_accessTokenUrl, parameters).Result;

					if (string.IsNullOrEmpty(stringResponse))
					{
						answers.Add("reason", "The Access Token URL returned nothing.");
						Answers.Instance.LogLogin(name: "TwitchLogin", success: false, customAttributes: answers);
						return;
					}

					TwitchAuthResult result = JsonConvert.DeserializeObject<TwitchAuthResult>(stringResponse);

					if (result == null)
					{
						answers.Add("reason", "The TwitchAuthResult JSON was unable to deserialize.");
						Answers.Instance.LogLogin(name: "TwitchLogin", success: false, customAttributes: answers);
						return;
					}

					// True means a failure status: then no token is saved, and any alert comes
					// from HandleSuccessResponse.
					bool shouldRetry = HandleSuccessResponse(result.Status);
					if (!shouldRetry)
					{
						SaveAccessToken(result.Token);
						Answers.Instance.LogLogin(name: "TwitchLogin", success: true, customAttributes: null);
					}
				}
				catch (Exception e)
				{
					answers.Add("reason", "An exception occurred. See Crashlytics Error.");
					Answers.Instance.LogLogin(name: "TwitchLogin", success: false, customAttributes: answers);
					Logger.Error("Failed to authenticate with Twitch.", e);
				}
			});
		}

		/// <summary>
		/// Returns false for "Success". Returns true for any other status; the two known failure
		/// statuses first show an alert on the main thread.
		/// </summary>
		public static bool HandleSuccessResponse(string response)
		{
			if (response == TwitchAuthResult.StatusSuccess)
				return false;

			Logger.Warn($"Failed to authenticate with Twitch. Status: {response}");

			if (response == TwitchAuthResult.StatusInvalidAccessToken)
			{
				// Alerts are marshalled to the main thread because this method is called from the
				// background task in RequestAccessToken.
				MasterViewModel.Instance.View.InvokeOnMainThread(() => {
					MasterViewModel.Instance.View.DisplayAlert("Twitch Login Failed", "Please try signing in again.", null, "OK");
				});
				return true;
			}
			if (response == TwitchAuthResult.StatusTwitchUserNotFound)
			{
				MasterViewModel.Instance.View.InvokeOnMainThread(() => {
					MasterViewModel.Instance.View.DisplayAlert(
						$"{Instance.PropertyName} Account Not Found", 
						$"Go to {Instance.PropertyName} to either merge with your existing " + $"{Instance.PropertyName} account or create a new one.",
						(sender, e) => {
							// Only the OK option opens the merge page.
							if (e.SelectedOption == "OK")
							{
								GoToMergeUrl();
							}
						},
						"Cancel", "OK"
					);
				});
				return true;
			}

			// Other statuses get only the warning log and no alert.
			return true;
		}

		public static void GoToMergeUrl()
		{
			MasterViewModel.Instance.View.NavigateToBrowser(Instance.MergeUrl);
		}

		public static void SaveAccessToken(string accessToken)
		{
			// Persists the token before updating memory, so the stored setting and IsLoggedIn
			// agree once this returns.
			CrossSettings.Current.AddOrUpdateValue(ACCESS_TOKEN_KEY, accessToken);
			AccessToken = accessToken;

			Logger.Info("Access token saved successfully.");

			try
			{
				MasterViewModel.Instance.InvokeOnMainThread(() => {
					MasterViewModel.Instance.View.RefreshSideNavigationItems();
					MasterViewModel.Instance.View.NavigateToFirstContent();
				});
			}
			catch (Exception)
			{
				// Swallows errors from MasterViewModel, so the token saved above is kept.
				Logger.Warn("To handle exception when MasterViewModel has not been implemented.");
			}
		}

		/// <summary>
		/// Clears both the stored and the in-memory token; navigation is not refreshed here.
		/// </summary>
		public static void LogOut()
		{
			CrossSettings.Current.Remove(ACCESS_TOKEN_KEY);
			AccessToken = null;
		}

		public interface ITwitchAuthImpl
		{
			void NavigateToAuthentication();
			void Authenticate();
		}
	}

	public static class TwitchAuthResources
	{
		public static readonly string AuthUrl = @"https://api.twitch.tv/kraken/oauth2/authorize?response_type=code&scope=user_read&client_id={0}&redirect_uri={1}";

		public static readonly string ContextLabel = "Log in to {0} with your Twitch account.";
		public static readonly string MergeLabel = "You can merge your {0} account with Twitch here.";
		public static readonly SharedColor TwitchPurple = SharedColor.FromHex("#551A8B");
	}
}
