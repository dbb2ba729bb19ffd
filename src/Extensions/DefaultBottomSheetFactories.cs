/*
 * Supplies the bottom sheet with its collaborators. The factory builds each presentation
 * controller with one shared configuration and a dismissal handler taken from the provider at that
 * moment. The default handler always permits dismissal and dismisses whatever the stored
 * presenting controller currently presents, passing the stored completion along.
 */
using System;
using UIKit;

namespace SolmeTix.BottomSheet.iOS.Extensions
{
    public sealed class DefaultBottomSheetPresentationControllerFactory : IBottomSheetPresentationControllerFactory
    {
        private readonly BottomSheetConfiguration _configuration;
        private readonly Func<IBottomSheetModalDismissalHandler> _dismissalHandlerProvider;

        public DefaultBottomSheetPresentationControllerFactory(BottomSheetConfiguration configuration, Func<IBottomSheetModalDismissalHandler> dismissalHandlerProvider)
        {
            _configuration = configuration;
            _dismissalHandlerProvider = dismissalHandlerProvider;
        }

        /// <summary>
        /// The provider runs once per created controller, so it decides whether handlers are
        /// shared.
        /// </summary>
        public BottomSheetPresentationController MakeBottomSheetPresentationController(UIViewController presentedViewController, UIViewController presentingViewController) =>
                new BottomSheetPresentationController(presentedViewController, presentingViewController, _dismissalHandlerProvider(), _configuration);
    }

    public sealed class DefaultBottomSheetModalDismissalHandler : IBottomSheetModalDismissalHandler
    {
        private UIViewController? _presentingViewController;
        private Action? _dismissCompletion;

        public DefaultBottomSheetModalDismissalHandler(UIViewController presentingViewController, Action dismissCompletion)
        {
            _presentingViewController = presentingViewController;
            _dismissCompletion = dismissCompletion;
        }

        public bool CanBeDismissed => true;

        /// <summary>
        /// When nothing is presented the call does nothing and the completion is not run.
        /// </summary>
        public void PerformDismissal(bool animated) => _presentingViewController?.PresentedViewController?.DismissViewController(animated, _dismissCompletion);
    }
}
