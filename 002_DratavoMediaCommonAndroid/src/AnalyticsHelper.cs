/*
 * Sends screen views and custom events to both Answers and a single static Google Analytics
 * tracker. The tracker is built by Initialize, or lazily on first use from the ad manager's DFP
 * tracking id. While no id is available the tracker stays null, and only logging and Answers run.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Gms.Analytics;

using AnswersKit;

namespace Dratavo.Media.Common.Android
{
	public class AnalyticsHelper
	{
		private static Tracker _instance;

		private static Tracker Tracker
		{
			get
			{
				// Each read while no tracker exists retries creation, so an id that becomes
				// available later is still picked up.
				if (_instance == null)
					Initialize(Ads.AdManager.Instance?.AdConfig?.DfpConfig?.TrackingId);

				return _instance;
			}
		}

		public static void Initialize(string trackingId)
		{
			// A null or empty id leaves any existing tracker unchanged; a valid id replaces it.
			if (string.IsNullOrEmpty(trackingId))
				return;

			var analytics = GoogleAnalytics.GetInstance(Application.Context);
			_instance = analytics.NewTracker(trackingId);
		}

		public static void TrackView(string name)
		{
			if (!string.IsNullOrEmpty(name))
			{
				Logger.Info("Analytics => Tracking page: " + name);

				Answers.Instance.LogContentView(name, string.Empty, string.Empty);

				var viewBuilder = new HitBuilders.ScreenViewBuilder();

				if (Tracker != null)
				{
					Tracker.SetScreenName(name);
					// Every "Page" substring is removed for the page field, so "HomePage" is sent
					// as "Home".
					Tracker.SetPage(name.Replace("Page", string.Empty));
					Tracker.Send(viewBuilder.Build());
				}
			}
		}

		public static void TrackEvent(string category, string action, string label = null)
		{
			Logger.Info("Analytics => Tracking event: " + category + ", " + action + ", " + label);

			if (!string.IsNullOrEmpty(action))
			{
				var eventValues = new Dictionary<string, object>();
				eventValues.Add("Category", category);

				if (label != null)
					eventValues.Add("Label", label);

				Answers.Instance.LogCustom(action, eventValues);
			}

			// This runs whatever the action is, so an empty action that Answers skipped still
			// reaches the tracker.
			if (Tracker != null)
				Tracker.Send(new HitBuilders.EventBuilder().SetCategory(category).SetAction(action).SetLabel(label).Build());
		}
	}
}
