/*
 * Code-behind for a resource dictionary, providing custom popup placement callbacks. Each returns
 * a single vertical-axis placement whose point is measured from the target's top-left corner, in
 * device-independent units.
 */
using System.Windows.Controls;

namespace BrariVo.Resources
{
    using System.Windows;

    using System.Windows.Controls.Primitives;

    public partial class Controls : ResourceDictionary
    {
        public Controls()
        {
        }

        /// <summary>
        /// Puts the popup 6 units left of the target's left edge and 2 below its bottom; a 30-high
        /// target gives (-6, 32).
        /// </summary>
        public CustomPopupPlacement[] PopupPlacement_LeftEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            var p = new CustomPopupPlacement(
                new Point(
                    -6,
                    targetSize.Height + 2.0),
                PopupPrimaryAxis.Vertical);

            return new CustomPopupPlacement[] { p };
        }

        /// <summary>
        /// Aligns right edges and places the popup 6 above the target: target 100 wide, popup 40x30
        /// gives (60, -36).
        /// </summary>
        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignTop(Size popupSize, Size targetSize, Point offset)
        {
            var p = new CustomPopupPlacement(
                new Point(
                    targetSize.Width - popupSize.Width,
                    -6 - popupSize.Height),
                PopupPrimaryAxis.Vertical);

            return new CustomPopupPlacement[] { p };
        }

        /// <summary>
        /// Aligns right edges just below the target: target 100x30, popup 40 wide gives (60, 36).
        /// </summary>
        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            var p = new CustomPopupPlacement(
                new Point(
                    targetSize.Width - popupSize.Width,
                    targetSize.Height + 6),
                PopupPrimaryAxis.Vertical);

            return new CustomPopupPlacement[] { p };
        }

    }
}
