/*
 * Creates the presentation controller for a given presented and presenting pair, letting callers
 * choose the configuration and handler it is built with.
 */
using UIKit;

namespace SolmeTix.BottomSheet.iOS
{
    public interface IBottomSheetPresentationControllerFactory
    {
        BottomSheetPresentationController MakeBottomSheetPresentationController(
                UIViewController presentedViewController,
                UIViewController presentingViewController);
    }
}
