/*
 * Supplies CustomPopupPlacement callbacks for popups. Each returns one position for the popup's
 * top-left corner relative to the target's top-left, and marks the vertical axis as the one WPF
 * shifts the popup along when it would go off screen.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;


namespace DraroRel.Resources
{
    public partial class Controls : ResourceDictionary
    {
		public CustomPopupPlacement[] PopupPlacement_LeftEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            // Puts the popup 6 units left of the target and 2 units below its bottom edge; for a
            // target 30 high that is (-6, 32).
            var point = new CustomPopupPlacement(new Point(-6, targetSize.Height + 2), PopupPrimaryAxis.Vertical);
            var placements = new[] { point };
            return placements;
        }

		public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignTop(Size popupSize, Size targetSize, Point offset)
        {
            // A 100x30 target and a 200x50 popup give (-100, -56): the right edges line up and the
            // popup ends 6 units above the target.
            var point = new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width, (-6.0 - popupSize.Height)), PopupPrimaryAxis.Vertical);
            var placements = new[] { point };
            return placements;
        }
        
        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            var point = new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width, targetSize.Height + 6.0), PopupPrimaryAxis.Vertical);
            var placements = new[] { point };
            return placements;
        }
    }
}
