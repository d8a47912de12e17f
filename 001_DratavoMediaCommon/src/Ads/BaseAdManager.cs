/*
 * Base for platform ad managers: Initialize downloads the JSON AdConfig and starts a clock, and
 * the other methods read that config, falling back to defaults when the config or a matching
 * screen is missing. CheckInterstitial keeps a screen counter per instance, and subclasses supply
 * DisplayInterstitial.
 */
using Dratavo.Media.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Media.Common.Helpers;
using Newtonsoft.Json;

namespace Dratavo.Media.Common.Ads
{
	public abstract class BaseAdManager
	{
		private int _interstitialCounter;
		private DateTime _startTime;

		public AdConfig AdConfig { get; private set; }

		public BaseAdManager()
		{
		}

		/// <summary>
		/// Blocks on the download through .Result; on any failure the error is logged and AdConfig
		/// stays as it was, which is null on the first call.
		/// </summary>
		public virtual void Initialize(string configUrl)
		{
			try
			{
				string adConfigString = WebRequestHelper.GetAsync(configUrl).Result;
				AdConfig = JsonConvert.DeserializeObject<AdConfig>(adConfigString);
			}
			catch (Exception e)
			{
				Logger.Error("Failed to obtain ad config.", e);
			}

			// Set even when loading fails, so TimeOffset in CheckInterstitial is counted from this
			// call.
			_startTime = DateTime.Now;
		}

		public abstract void DisplayInterstitial(object parameter);

		/// <summary>
		/// Call once per shown screen. With ScreenOffset 2 and ScreenInterval 3, counted calls 2, 5
		/// and 8 return true and the others return false.
		/// </summary>
		public bool CheckInterstitial()
		{
			InterstitialConfig config = AdConfig?.InterstitialConfig;
			if (config == null)
			{
				Logger.Info("Interstitial will not be displayed. No valid config available.");
				return false;
			}

			double secondsPassed = (DateTime.Now - _startTime).TotalSeconds;
			if (secondsPassed < config.TimeOffset)
			{
				Logger.Info("Interstitial will not be displayed. The initial time offset has not passed.");
				return false;
			}

			// Counted only once TimeOffset has passed, so screens seen earlier do not advance the
			// cycle.
			_interstitialCounter++;
			if (_interstitialCounter < config.ScreenOffset)
			{
				Logger.Info("Interstitial will not be displayed. The initial screen offset has not passed.");
				return false;
			}

			int intervalDifference = (_interstitialCounter - config.ScreenOffset) % config.ScreenInterval;
			if (intervalDifference == 0)
			{
				Logger.Info($"Interstitial should be displayed. Page View: {config.ScreenInterval}/{config.ScreenInterval}");
				return true;
			}

			Logger.Info($"Interstitial will not be displayed. Page View: {intervalDifference}/{config.ScreenInterval}");
			return false;
		}

		/// <summary>
		/// The most specific list wins: the slot's partners, then the screen's, then the global
		/// list; null, with an error logged, if none is set.
		/// </summary>
		protected List<AdPartner> GetAdPartners(string viewTag, AdSlot adSlot)
		{
			List<AdPartner> list = null;

			AdScreenConfig contentInfo = AdConfig?.AdScreenConfigs?.Find(x => x.ViewTag == viewTag);

			AdSlotConfig adSlotInfo = contentInfo?.AdSlotConfigs?.Find(x => x.AdSlot == adSlot);
			if (adSlotInfo?.AdPartners != null)
			{
				list = adSlotInfo.AdPartners;
			}
			else if (contentInfo?.AdPartners != null)
			{
				list = contentInfo.AdPartners;
			}
			else if (AdConfig?.AdPartners != null)
			{
				list = AdConfig.AdPartners;
			}
			else
			{
				list = null;
			}

			if (list == null)
			{
				Logger.Error($"Failed to find Ad Partners for Screen {viewTag} in Slot {adSlot}.");
			}

			return list;
		}

		public int GetAdFrequency(string viewTag)
		{
			AdScreenConfig contentInfo = AdConfig?.AdScreenConfigs?.FirstOrDefault(x => x.ViewTag == viewTag);
			// Returns 0 when the config or a screen with this tag is absent.
			return contentInfo?.InContentInterval ?? 0;
		}

		/// <summary>
		/// Returns the first of Native, InContent or Banner in the screen's slot order, and Native
		/// when there is no match.
		/// </summary>
		public AdSlot GetAdType(string viewTag)
		{
			AdScreenConfig contentInfo = AdConfig?.AdScreenConfigs?.FirstOrDefault(x => x.ViewTag == viewTag);
			if (contentInfo != null)
			{
				AdSlotConfig adSlotInfo = contentInfo.AdSlotConfigs?.FirstOrDefault(x => x.AdSlot == AdSlot.Native || x.AdSlot == AdSlot.InContent || x.AdSlot == AdSlot.Banner);
				if (adSlotInfo != null)
				{
					return adSlotInfo.AdSlot;
				}
			}

			return AdSlot.Native;
		}

	}
}
