/*
 * Sets the grid span for each item in a list that mixes ads with data. Ad positions get the
 * subclass's AdSpanSize. Other positions are mapped through the adapter's GetDataPosition before
 * the subclass is asked for their span.
 */
using Android.Content.Res;
using Android.Support.V7.Widget;

using Dratavo.Media.Common.Android.Adapters;

namespace Dratavo.Media.Common.Android
{
	public abstract class BaseAdSpanSizeLookup<T> : GridLayoutManager.SpanSizeLookup
	{
		private BaseAdAdapter<T> _adAdapter;

		public BaseAdSpanSizeLookup(BaseAdAdapter<T> adAdapter)
		{
			_adAdapter = adAdapter;
		}

		public override int GetSpanSize(int position)
		{
			if (_adAdapter.IsAdPosition(position))
				return AdSpanSize;

			// Subclasses receive the index as mapped by the adapter, not the raw list position.
			return GetDataSpanSize(_adAdapter.GetDataPosition(position));
		}

		public abstract int AdSpanSize { get; }
		public abstract int GetDataSpanSize(int position);
	}
}
