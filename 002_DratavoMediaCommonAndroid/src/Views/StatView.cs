/*
 * Abstract layout that inflates a subclass-supplied layout and fills its title and value text
 * views from the statTitle and statValue XML attributes.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Dratavo.Media.Common.Android.Views
{
	public abstract class StatView : LinearLayout
	{
		/// <summary>
		/// These are read from the base constructor, before any subclass constructor body runs, so
		/// overrides must return constants.
		/// </summary>
		protected abstract int StatViewLayoutResource { get; }
		protected abstract int StatViewTitleResource { get; }
		protected abstract int StatViewValueResource { get; }

		private TextView _statTitle;
		private TextView _statValue;

		/// <summary>
		/// This path skips Initialize, so both text views stay null. The properties below then
		/// return null and ignore writes.
		/// </summary>
		public StatView(Context context) : base(context)
		{ }

		public StatView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize(context, attrs);
		}

		public StatView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize(context, attrs);
		}

		private void Initialize(Context context, IAttributeSet attrs)
		{
			var inflater = LayoutInflater.From(context);
			// With attachToRoot true, the returned view is this layout, so lookups search the
			// inflated children.
			var view = inflater.Inflate(StatViewLayoutResource, this, true);

			_statTitle = view.FindViewById<TextView>(StatViewTitleResource);
			_statValue = view.FindViewById<TextView>(StatViewValueResource);

			var styles = context.ObtainStyledAttributes(attrs, Resource.Styleable.StatView);
			_statTitle.Text = styles.GetString(Resource.Styleable.StatView_statTitle);
			_statValue.Text = styles.GetString(Resource.Styleable.StatView_statValue);
			// The typed array is released only after both strings are copied.
			styles.Recycle();
		}

		public string StatTitle
		{
			get { return _statTitle?.Text; }
			set { _statTitle?.SetText(value, TextView.BufferType.Normal); }
		}

		public string StatValue
		{
			get { return _statValue?.Text; }
			set { _statValue?.SetText(value, TextView.BufferType.Normal); }
		}
	}
}
