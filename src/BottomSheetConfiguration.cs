/*
 * Holds an optional header view for a bottom sheet and its options, which start as a default
 * BottomSheetOptions instance.
 */
using UIKit;

namespace SolmeTix.BottomSheet.iOS
{
    public class BottomSheetConfiguration
    {
        public UIView HeaderView { get; set; }
        public BottomSheetOptions Options { get; set; } = new BottomSheetOptions();

        public BottomSheetConfiguration(UIView headerView = null)
        {
            HeaderView = headerView;
        }
    }
}
