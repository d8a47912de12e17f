/*
 * Sets RecyclerView item spacing for the home grid, with one margin read from resources when the
 * decoration is built. The header at adapter position 0 gets only a bottom gap, and every other
 * item is inset on all four sides.
 */
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;

using Rect = Android.Graphics.Rect;

namespace Dratavo.Media.Calralia.Common.Android
{
    public class HomeMarginDecoration : RecyclerView.ItemDecoration
    {
        #region Properties

        int _margin;

        #endregion

        #region Constructors

        public HomeMarginDecoration(global::Android.Content.Context context)
        {
            // Read once here, so a later change to resources or configuration needs a new
            // decoration.
            _margin = context.Resources.GetDimensionPixelSize(Resource.Dimension.home_grid_margin);
        }
        #endregion

        #region Methods

        #region Public

        #region GetItemOffsets

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            // A view no longer in the adapter reports -1 and falls to the full-margin branch.
            int itemPosition = parent.GetChildAdapterPosition(view);

            // item 0 is for Header
            if (itemPosition == 0)
            {
                // Header spans the edge, so it gets no side or top inset, only spacing below it.
                outRect.Set(0, 0, 0, _margin);
            }
            else
            {
                // Neighbouring offsets add up: with an 8px margin, two adjacent items are 16px
                // apart but only 8px from the list edge.
                outRect.Set(_margin, _margin, _margin, _margin);
            }
        }

        #endregion

        #endregion

        #endregion
    }
}
