/*
 * Presented controllers implementing this have their ScrollView tracked, so pulling it down from
 * the top drags the sheet toward dismissal.
 */
using UIKit;

namespace SolmeTix.BottomSheet.iOS
{
    public interface IScrollableBottomSheetPresentedController
    {
        UIScrollView ScrollView { get; }
    }
}
