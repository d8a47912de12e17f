/*
 * A FrameLayout placeholder that asks the shared AdManager for its own ad, with an empty tag, the
 * first time it is attached to a window. Its slot comes from the constructor, where Mpu1 is the
 * default, or from the layout's slot attribute. The slot selects the partner list and the ad size.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using Dratavo.Media.Common.Ads;
using Dratavo.Media.Common.Android;

namespace Dratavo.Media.Common.Android.Ads
{
	public class AdView : FrameLayout
	{
		/// <summary>
		/// Set before the request so that a later detach and re-attach does not request a second
		/// ad; nothing ever resets it.
		/// </summary>
		private bool _adLoaded = false;

		public AdView(Context context) : this(context, AdSlot.Mpu1)
		{

		}

		public AdView(Context context, AdSlot slot) : base(context)
		{
			this.Slot = slot;
		}

		public AdView(Context context, IAttributeSet attributes) : base(context, attributes)
		{
			var ta = context.Theme.ObtainStyledAttributes (attributes, Resource.Styleable.AdView, 0, 0);
			try 
			{
				// When the layout omits the slot attribute, the slot is InContent.
				this.Slot = (AdSlot)ta.GetInt (Resource.Styleable.AdView_slot, (int)AdSlot.InContent);
			}
			finally 
			{
				ta.Recycle ();
			}
		}

		public AdSlot Slot { get; set; }

		protected override void OnAttachedToWindow () {
			base.OnAttachedToWindow ();
			LoadAd ();
		}

		void LoadAd ()
		{
			if (!_adLoaded) {
				_adLoaded = true;
				AdManager.Instance.PopulateAdView (this, string.Empty);
			}
		}
	}
}
