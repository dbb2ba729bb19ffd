/*
 * Sizes a bottom sheet to its top page's preferred content height plus a header and navigation
 * bar. A single custom detent computes that height on demand, and every stack change, child size
 * change or layout change updates PreferredContentSize and invalidates the detent. An optional
 * header view is moved into whichever page is on top, with extra top safe-area inset to make room.
 * Pages leaving the stack, and all pages when the sheet is dismissed, are unbound through
 * FrameBinder, deferred to the end of an animated transition.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using UIKit;

namespace SolmeTix.BottomSheet.iOS
{
    public sealed class NativeBottomSheetNavigationController : UINavigationController
    {
        private readonly BottomSheetConfiguration _configuration;
        private readonly SheetDelegate _sheetDelegate;
        private UISheetPresentationControllerDetent _contentDetent;
        private UIViewController _headerHost;
        private UIEdgeInsets _originalInsets = UIEdgeInsets.Zero;
        /// <summary>
        /// Last width and total height seen in layout, used to skip updates for changes under half
        /// a point.
        /// </summary>
        private double _lastWidth;
        private double _lastHeight;
        /// <summary>
        /// Makes ReleaseBindings run at most once, since both the delegate and ViewDidDisappear can
        /// call it.
        /// </summary>
        private bool _released;

        public NativeBottomSheetNavigationController(
            UIViewController rootViewController,
            BottomSheetConfiguration configuration) : base(rootViewController)
        {
            _configuration = configuration ?? new BottomSheetConfiguration();
            var options = _configuration.Options ?? new BottomSheetOptions();
            // Without a preferred width a page sheet is used; with one, a form sheet whose width
            // follows PreferredContentSize.
            ModalPresentationStyle = options.PreferredWidth == null
                ? UIModalPresentationStyle.PageSheet
                : UIModalPresentationStyle.FormSheet;
            // A non-cancelable sheet blocks interactive dismissal.
            ModalInPresentation = !options.IsCancelable;
            _sheetDelegate = new SheetDelegate(this);

            // If the view was loaded during base construction, ViewDidLoad ran while
            // _configuration was still null and ConfigureSheet returned early, so setup is
            // repeated here.
            if (IsViewLoaded)
            {
                ConfigureSheet();
                UpdateContentSize(animated: false);
            }
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            ConfigureSheet();
        }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);
            UpdateContentSize(animated: false);
        }

        private void ConfigureSheet()
        {
            // The existing detent marks the sheet as configured, so repeated calls return
            // immediately.
            if (_configuration == null || _contentDetent != null)
            {
                return;
            }

            var sheet = SheetPresentationController;
            if (sheet == null)
            {
                return;
            }

            sheet.Delegate = _sheetDelegate;
            sheet.PrefersGrabberVisible = true;
            sheet.PrefersEdgeAttachedInCompactHeight = true;
            sheet.PrefersScrollingExpandsWhenScrolledToEdge = false;
            if (_configuration.Options?.PreferredWidth != null)
            {
                sheet.WidthFollowsPreferredContentSizeWhenEdgeAttached = true;
            }

            // The detent closure holds the controller weakly so it does not keep the sheet alive;
            // once collected, the detent falls back to the maximum height.
            var owner = new WeakReference<NativeBottomSheetNavigationController>(this);
            _contentDetent = UISheetPresentationControllerDetent.Create(
                "solmetix-content",
                context =>
                {
                    if (!owner.TryGetTarget(out var controller))
                    {
                        return context.MaximumDetentValue;
                    }

                    var contentHeight = controller.TopViewController?.PreferredContentSize.Height ?? 0;
                    // Uses the current top page at resolution time, so pushing or popping changes
                    // the sheet height after detents are invalidated.
                    return (nfloat)BottomSheetSizing.ResolveHeight(
                        contentHeight,
                        controller.ChromeHeight,
                        context.MaximumDetentValue);
                });
            sheet.Detents = new[] { _contentDetent };
        }

        private double HeaderHeight => _configuration.HeaderView?.Bounds.Height ?? 0;
        /// <summary>
        /// Example: a 56-point header with a visible 44-point navigation bar gives 100 points of
        /// chrome; a hidden bar gives 56.
        /// </summary>
        private double ChromeHeight => HeaderHeight + (NavigationBarHidden ? 0 : NavigationBar.Bounds.Height);

        public override void PreferredContentSizeDidChangeForChildContentContainer(IUIContentContainer container)
        {
            base.PreferredContentSizeDidChangeForChildContentContainer(container);
            // Only the visible page's size changes resize the sheet; this path animates.
            if (ReferenceEquals(container, TopViewController))
            {
                UpdateContentSize(animated: true);
            }
        }

        public override void ViewDidLayoutSubviews()
        {
            base.ViewDidLayoutSubviews();
            // The header is repositioned on every layout because the host's safe-area insets and
            // width can change.
            MoveHeaderToTopController();
            var width = View?.Bounds.Width ?? 0;
            var height = (TopViewController?.PreferredContentSize.Height ?? 0) + ChromeHeight;
            // Example: last height 300 and new height 300.3 is ignored; 301 triggers an unanimated
            // update.
            if (Math.Abs(width - _lastWidth) > 0.5 || Math.Abs(height - _lastHeight) > 0.5)
            {
                _lastWidth = width;
                _lastHeight = height;
                UpdateContentSize(animated: false);
            }
        }

        public override void PushViewController(UIViewController viewController, bool animated)
        {
            base.PushViewController(viewController, animated);
            UpdateContentSize(animated);
        }

        public override UIViewController PopViewController(bool animated)
        {
            var controller = base.PopViewController(animated);
            UpdateContentSize(animated);
            if (controller != null)
            {
                // Base returns null when only the root remains, in which case nothing is released.
                ReleaseRemovedControllers(new[] { controller }, animated);
            }

            return controller;
        }

        public override UIViewController[] PopToRootViewController(bool animated)
        {
            var removed = base.PopToRootViewController(animated);
            UpdateContentSize(animated);
            if (removed != null)
            {
                ReleaseRemovedControllers(removed, animated);
            }

            return removed;
        }

        public override void SetViewControllers(UIViewController[] controllers, bool animated)
        {
            // UIKit calls the designated initializer from the base constructor
            // before our configuration field is assigned.
            var previous = _configuration == null
                ? Array.Empty<UIViewController>()
                : ViewControllers;
            base.SetViewControllers(controllers, animated);
            UpdateContentSize(animated);
            // Only controllers present before and absent now are released; for example [A, B]
            // replaced by [A, C] releases B.
            ReleaseRemovedControllers(previous.Except(controllers).ToArray(), animated);
        }

        private void ReleaseRemovedControllers(UIViewController[] controllers, bool animated)
        {
            if (controllers.Length == 0)
            {
                return;
            }

            // During an animated transition unbinding waits for the completion, and a cancelled
            // transition keeps the controllers bound.
            var coordinator = TransitionCoordinator_UIViewController.GetTransitionCoordinator(this);
            if (animated && coordinator != null && coordinator.IsAnimated)
            {
                var scheduled = coordinator.AnimateAlongsideTransition(
                    _ => { },
                    context =>
                    {
                        if (!context.IsCancelled)
                        {
                            foreach (var controller in controllers)
                            {
                                // Rechecked in the completion so a controller added back to the
                                // stack meanwhile keeps its bindings.
                                if (!ViewControllers.Contains(controller))
                                {
                                    FrameBinder.Unbind(controller);
                                }
                            }
                        }
                    });
                // If the completion could not be scheduled, controllers are unbound immediately.
                if (!scheduled)
                {
                    foreach (var controller in controllers)
                    {
                        if (!ViewControllers.Contains(controller))
                        {
                            FrameBinder.Unbind(controller);
                        }
                    }
                }
            }
            else
            {
                foreach (var controller in controllers)
                {
                    if (!ViewControllers.Contains(controller))
                    {
                        FrameBinder.Unbind(controller);
                    }
                }
            }
        }

        private void UpdateContentSize(bool animated)
        {
            // Skipped during base construction and before the view loads, when the sheet cannot be
            // sized yet.
            if (_configuration == null || !IsViewLoaded)
            {
                return;
            }

            MoveHeaderToTopController();
            // A width of 0 is set when no preferred width is configured.
            PreferredContentSize = new CoreGraphics.CGSize(
                _configuration.Options?.PreferredWidth ?? 0,
                (TopViewController?.PreferredContentSize.Height ?? 0) + ChromeHeight);

            var sheet = SheetPresentationController;
            // Detent changes animate only when the sheet is on screen and not mid-presentation or
            // mid-dismissal; otherwise they are applied directly.
            if (animated && View?.Window != null && !IsBeingPresented && !IsBeingDismissed)
            {
                sheet?.AnimateChanges(() => sheet.InvalidateDetents());
            }
            else
            {
                sheet?.InvalidateDetents();
            }
        }

        /// <summary>
        /// Reparents the header into the top page's view once per host change, raising the host's
        /// top safe-area inset by the header height so content sits below it.
        /// </summary>
        private void MoveHeaderToTopController()
        {
            var header = _configuration.HeaderView;
            var top = TopViewController;
            if (header == null || top?.IsViewLoaded != true)
            {
                return;
            }

            if (!ReferenceEquals(top, _headerHost))
            {
                // The previous host gets its original insets back before the new host is adjusted.
                RestoreHeaderHost();
                _headerHost = top;
                _originalInsets = top.AdditionalSafeAreaInsets;
                var insets = _originalInsets;
                insets.Top += (nfloat)HeaderHeight;
                top.AdditionalSafeAreaInsets = insets;
                top.View.AddSubview(header);
            }

            // Example: a host safe-area top of 120 with a 56-point header places the header at y =
            // 64; negative results clamp to 0.
            header.Frame = new CoreGraphics.CGRect(
                0,
                Math.Max(0, top.View.SafeAreaInsets.Top - HeaderHeight),
                top.View.Bounds.Width,
                HeaderHeight);
        }

        /// <summary>
        /// Detaches the header and restores the saved insets of the page that last held it.
        /// </summary>
        private void RestoreHeaderHost()
        {
            if (_headerHost == null)
            {
                return;
            }

            _configuration.HeaderView?.RemoveFromSuperview();
            _headerHost.AdditionalSafeAreaInsets = _originalInsets;
            _headerHost = null;
        }

        public override void ViewDidDisappear(bool animated)
        {
            base.ViewDidDisappear(animated);
            // Releases on dismissal or when no longer presented, but not when merely covered by
            // another presentation.
            if (IsBeingDismissed || PresentingViewController == null)
            {
                ReleaseBindings();
            }
        }

        internal void ReleaseBindings()
        {
            if (_released)
            {
                return;
            }

            _released = true;
            RestoreHeaderHost();
            foreach (var controller in ViewControllers)
            {
                FrameBinder.Unbind(controller);
            }
        }

        /// <summary>
        /// The detent and delegate are disposed only on explicit disposal, not on finalization.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _contentDetent?.Dispose();
                _sheetDelegate?.Dispose();
            }

            base.Dispose(disposing);
        }

        private sealed class SheetDelegate : UISheetPresentationControllerDelegate
        {
            /// <summary>
            /// Held weakly so the presentation controller's delegate does not keep the sheet alive.
            /// </summary>
            private readonly WeakReference<NativeBottomSheetNavigationController> _owner;

            public SheetDelegate(NativeBottomSheetNavigationController owner)
            {
                _owner = new WeakReference<NativeBottomSheetNavigationController>(owner);
            }

            public override bool ShouldDismiss(UIPresentationController controller)
            {
                // Dismissal is refused once the owner is gone; with no options, the sheet counts
                // as cancelable.
                return _owner.TryGetTarget(out var owner) && (owner._configuration.Options?.IsCancelable ?? true);
            }

            public override void DidDismiss(UIPresentationController controller)
            {
                // Covers interactive dismissal, releasing bindings if the owner still exists.
                if (_owner.TryGetTarget(out var owner))
                {
                    owner.ReleaseBindings();
                }
            }
        }
    }
}
