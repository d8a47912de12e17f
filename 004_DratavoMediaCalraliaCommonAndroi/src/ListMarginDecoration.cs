/*
 * Gives every RecyclerView item an equal inset on all four sides. It uses the same dimension
 * resource as the home grid decoration, but has no header special case.
 */
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Content;


using Rect = Android.Graphics.Rect;

namespace Dratavo.Media.Calralia.Common.Android
{
    public class ListMarginDecoration : RecyclerView.ItemDecoration
    {
        #region Properties

        private readonly int _margin;

        #endregion

        #region Constructors

        public ListMarginDecoration(Context context)
        {
            // Reuses the home grid margin dimension, so changing it affects both decorations.
            _margin = context.Resources.GetDimensionPixelSize(Resource.Dimension.home_grid_margin);
        }

        #endregion

        #region Methods

        #region Public

        #region GetItemOffsets

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            // Applied to every position including 0, and adjacent items end up two margins apart.
            outRect.Set(_margin, _margin, _margin, _margin);
        }

        #endregion              

        #endregion

        #endregion
    }
}
