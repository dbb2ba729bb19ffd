/*
 * Adds PresentBottomSheet, which presents a NativeBottomSheetNavigationController modally with
 * animation and no completion callback.
 */
using UIKit;

namespace SolmeTix.BottomSheet.iOS.Extensions
{
    public static class UIViewControllerExtension
    {
        public static void PresentBottomSheet(this UIViewController self, NativeBottomSheetNavigationController viewController)
        {
            self.PresentViewController(viewController, true, null);
        }
    }
}
