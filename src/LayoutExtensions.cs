using System;
using Xamarin.Forms;

namespace MimeTro.Core
{
    public static class LayoutExtensions
    {
        /// <summary>
        /// Tries to update the RelativeLayout bounds if the width or height properties of the view are changed
        /// This function circumvents a problem in the Xamarin Forms code base whereby:
        ///     * When we change the width or height of a view after the containing layout has been created
        ///     * Then the RelativeLayout does not automatically update
        ///     * Which may mean that our view does not appear on the page or is positioned incorrectly
        /// Nb. There are other circumstances in which RelativeLayout does not update properly, in particular if there is animation in use
        /// </summary>
        public static void UpdateConstraints(this RelativeLayout layout, View view) {
            if (layout == null || view == null) {
                return;
            }

            // The handler is never detached here. Each call for the same view adds one more
            // ForceLayout per size change, and the closure keeps the layout reachable for as long
            // as the view lives.
            view.PropertyChanged += (sender, e) => {
                if (e.PropertyName == "Width" || e.PropertyName == "Height") {
                    layout.ForceLayout();
                }
            };
        }

        public static BoxView GreyLine()
        {
            return BoxViewLine (Colours.LightGreyLine, 1);
        }

        public static BoxView Line(Color colour) {
            // OnPlatform takes iOS, Android, WinPhone values in that order. The line is 1 high on
            // iOS and Windows Phone and 0 on Android.
            return BoxViewLine (colour, Device.OnPlatform (1, 0, 1));
        }

        public static BoxView BoxViewLine(Color colour, double height)
        {
            var boxView = new BoxView ();
            boxView.BackgroundColor = colour;
            boxView.HeightRequest = height;
            return boxView;
        }

        /// <summary>
        /// No colour is set, so the box only takes up vertical space.
        /// </summary>
        public static BoxView Spacer(double height) {
            var boxView = new BoxView ();
            boxView.HeightRequest = height;
            return boxView;
        }

        /// <summary>
        /// Adds a view to a RelativeLayout with constraints measured from the parent layout.
        /// </summary>
        public static void Add(this RelativeLayout.IRelativeList<View> children, View view,
            Func<RelativeLayout, double> x, Func<RelativeLayout, double> y,
            Func<RelativeLayout, double> width = null, Func<RelativeLayout, double> height = null)
        {
            // x and y become parent-relative constraints. Width and height go through the overload
            // below, which keeps null as null.
            children.Add(view, Constraint.RelativeToParent(x), Constraint.RelativeToParent(y), width, height);
        }

        /// <summary>
        /// A null width or height function gives a null constraint, leaving that size to the view's
        /// own measurement.
        /// </summary>
        public static void Add(this RelativeLayout.IRelativeList<View> children, View view,
            Constraint x, Constraint y, Func<RelativeLayout, double> width, Func<RelativeLayout, double> height)
        {
            children.Add(view, x, y,
                width == null ? null : Constraint.RelativeToParent(width),
                height == null ? null : Constraint.RelativeToParent(height));
        }
    }
}
