/*
 * Presents a view controller as a bottom sheet. The sheet is sized from its preferred content
 * height, with a tappable shading view behind it and an optional header placed just above its top
 * edge, and it animates in from and out to below the container. Dismissal can be driven
 * interactively in two ways: by a pan on the sheet or header, or by pulling down a tracked scroll
 * view once its content is at the top. Both paths share one percent-driven transition that is
 * created when a drag starts and cleared when it ends. A state field follows UIKit's presentation
 * and dismissal callbacks and gates gestures and tap dismissal, while the supplied dismissal
 * handler decides whether dismissal may happen and carries it out.
 */
using System;
using System.Runtime.InteropServices;
using CoreFoundation;
using CoreGraphics;
using SolmeTix.BottomSheet.iOS.Extensions;
using Foundation;
using ObjCRuntime;
using UIKit;
using SolmeTix.BottomSheet.iOS.Helpers;
using SolmeTix.Extended.iOS;
using ModalDismissalHandler = SolmeTix.BottomSheet.iOS.IBottomSheetModalDismissalHandler;

namespace SolmeTix.BottomSheet.iOS
{
    public class BottomSheetPresentationController : UIPresentationController, IUIGestureRecognizerDelegate, IUIViewControllerAnimatedTransitioning, IUINavigationControllerDelegate, IUIScrollViewDelegate
    {
        /// <summary>
        /// Moves Presenting, Presented, Dismissing, Dismissed through the UIKit callbacks below. A
        /// failed presentation goes straight to Dismissed and a cancelled dismissal returns to
        /// Presented. Only Presented lets pan gestures begin and taps dismiss.
        /// </summary>
        State _state;
        /// <summary>
        /// True between the tracked scroll view's begin-drag and will-end-drag callbacks;
        /// scroll-driven dismissal is only considered while it is set.
        /// </summary>
        bool _isDragging;
        /// <summary>
        /// Set while the navigation controller is pushing or popping, which blocks scroll-driven
        /// dragging and touches on the pan gestures.
        /// </summary>
        bool _isNavigationTransitionInProgress;
        
        // Properties for interactive Dismissal
        bool _didStartDragging;
        /// <summary>
        /// Sum of the scroll view's pan translation gathered only while the overlay is being
        /// dragged; it drives the transition progress.
        /// </summary>
        NFloat _overlayTranslation = 0;
        /// <summary>
        /// Pan translation seen at the previous scroll callback, so each callback adds just the
        /// change since then.
        /// </summary>
        NFloat _scrollViewTranslation = 0;
        /// <summary>
        /// Pan translation at the last scroll callback before overlay dragging took over. It is
        /// subtracted at drag end so the fling decision measures only the overlay part of the drag.
        /// </summary>
        CGPoint _lastTranslationBeforeDragging = CGPoint.Empty;
        
        /// <summary>
        /// Non-null only from the start of an interactive dismissal until it is finished or
        /// cancelled. Every progress update goes through a null-conditional call, so updates made
        /// without one do nothing.
        /// </summary>
        UIPercentDrivenInteractiveTransition _interactionController;

        public IUIViewControllerInteractiveTransitioning InteractiveTransition =>
                _interactionController;

        bool IsInteractiveTransitionCanBeHandled() =>
                _isDragging && !_isNavigationTransitionInProgress;
        
        public UIView ShadingView { get; set; }
        
        public UIView HeaderView { get; set; }
        
        IBottomSheetModalDismissalHandler _dismissalHandler;
        
        BottomSheetConfiguration _configuration;
        
        /// <summary>
        /// Last known window safe-area insets, used by the frame calculation when the presented
        /// view has no window.
        /// </summary>
        UIEdgeInsets _cachedInsets = UIEdgeInsets.Zero;
        bool _shouldPresentInFullscreen;
        CGRect _frameOfPresentedViewInContainerView;
        
        /// <summary>
        /// The scroll view whose multicast delegate includes this controller; it is replaced when
        /// another controller is shown in the navigation stack.
        /// </summary>
        UIScrollView _trackedScrollView { get; set; } = null;
        
        public BottomSheetPresentationController(UIViewController presentedViewController, UIViewController presentingViewController, IBottomSheetModalDismissalHandler dismissalHandler, BottomSheetConfiguration configuration) : base(presentedViewController, presentingViewController)
        {
            _dismissalHandler = dismissalHandler;
            _configuration = configuration;
        }

        void SetupGesturesForPresentedView()
        {
            SetupPanGesture(PresentedView);
            SetupPanGesture(HeaderView);
        }

        void SetupPanGesture(UIView view)
        {
            if (view is null)
            {
                return;
            }
            
            var panGesture = new UIPanGestureRecognizer(HandlePanGesture);
            view.AddGestureRecognizer(panGesture);
            // Setting the delegate routes the should-begin, failure-requirement and receive-touch
            // questions below to this controller.
            panGesture.Delegate = this;
        }
        
        void SetupScrollTrackingIfNeeded()
        {
            // Scroll tracking is only set up when a navigation controller is presented;
            // registering on its multicast delegate is what delivers the will-show and did-show
            // callbacks below.
            if (PresentedViewController is UINavigationController navigationController)
            {
                navigationController.MulticastingDelegate().AddDelegate(this);

                if (navigationController.TopViewController != null)
                {
                    TrackScrollView(navigationController.TopViewController);
                }
                else
                {
                    // With no top controller this falls back to the navigation controller itself,
                    // which is tracked only if it implements the scrollable interface.
                    TrackScrollView(PresentedViewController);
                }
            }
        }

        void RemoveScrollTrackingIfNeeded()
        {
            _trackedScrollView?.MulticastingDelegate().RemoveDelegate(this);
            _trackedScrollView = null;
        }

        public override void PresentationTransitionWillBegin()
        {
            _state = State.Presenting;
            
            // Shading and header are added at the start of presentation so AnimateTransition can
            // fade and position them.
            AddSubviews();
        }

        public override void PresentationTransitionDidEnd(bool completed)
        {
            if (completed)
            {
                // Gestures and scroll tracking are installed only after presentation has
                // completed, so nothing can start a dismissal mid-presentation.
                SetupGesturesForPresentedView();
                SetupScrollTrackingIfNeeded();
                _state = State.Presented;
            }
            else
            {
                _state = State.Dismissed;
            }
        }

        public override void DismissalTransitionWillBegin()
        {
            _state = State.Dismissing;
        }

        public override void DismissalTransitionDidEnd(bool completed)
        {
            if (completed)
            {
                // Teardown happens only on a completed dismissal; a cancelled one keeps subviews
                // and tracking so the sheet stays usable.
                RemoveSubviews();
                RemoveScrollTrackingIfNeeded();
                
                _state = State.Dismissed;
            }
            else
            {
                _state = State.Presented;
            }
        }

        public override bool ShouldPresentInFullscreen => false; // must return false (!)
       

        /// <summary>
        /// Recomputed on every read from the current insets, preferred height and header height.
        /// </summary>
        public override CGRect FrameOfPresentedViewInContainerView => TargetFrameForPresentedView();

        public override void PreferredContentSizeDidChangeForChildContentContainer(IUIContentContainer container)
        {
            // A changed preferred content size of the child re-runs the frame calculation and
            // moves the header with it.
            UpdatePresentedViewSize();
        }
        
        public override void ContainerViewDidLayoutSubviews()
        {
            // Insets are cached here, before resizing, so the frame calculation still has them
            // when the presented view is out of its window.
            _cachedInsets = PresentedView?.Window?.SafeAreaInsets ?? UIEdgeInsets.Zero;
            UpdatePresentedViewSize();
        }
        
        void HandlePanGesture(UIPanGestureRecognizer panGesture)
        {
            // The Possible and Failed states fall through without action.
            switch (panGesture.State)
            {
                case UIGestureRecognizerState.Began:
                    ProcessPanGestureBegan(panGesture);
                    break;
                case UIGestureRecognizerState.Changed:
                    ProcessPanGestureChanged(panGesture);
                    break;
                case UIGestureRecognizerState.Ended:
                    ProcessPanGestureEnded(panGesture);
                    break;
                case UIGestureRecognizerState.Cancelled:
                    ProcessPanGestureCancelled(panGesture);
                    break;
                   
            }
        }

        void ProcessPanGestureBegan(UIPanGestureRecognizer panGesture)
        {
            StartInteractiveTransition();
        }

        void StartInteractiveTransition()
        {
            /// This is here to resign the keyboard on the first swipe.
            /// We must do it manually because the keyboard is linked to text box in the underlying
            /// view controller presented by this Bottom Sheet controller.
            /// It might be due to the GoToGo for the "Done" button. That could potentially be fixed
            /// by having different default action for `Enter` key.
            /// 
            /// <link>
            /// Apple documentation for underlying problem:
            /// https://developer.apple.com/documentation/uikit/uiviewcontroller/1621372-definespresentationcontext)
            /// </link>
            var currentFocus = UIResponderFocusHelper.CurrentFocus;
            // While a responder holds focus, the first swipe only resigns it and returns without
            // an interaction controller, so the rest of that pan leaves the sheet in place. For
            // scroll-driven drags, the next scroll callback tries again.
            if (currentFocus is not null)
            {
                currentFocus.ResignFirstResponder();
                return;
            }
            
            // Created before the dismissal call so InteractiveTransition already returns it when
            // dismissal begins, and the pan updates then drive it.
            _interactionController = new UIPercentDrivenInteractiveTransition();
            
            PresentingViewController.DismissViewController(true, () =>
            {
                // After dismissal ends, if the presenting controller no longer presents this
                // sheet, the handler's dismissal is run as well.
                if (PresentingViewController.PresentedViewController != PresentedViewController)
                {
                    _dismissalHandler.PerformDismissal(animated: true);
                }
            });
        }

        void ProcessPanGestureChanged(UIPanGestureRecognizer panGesture)
        {
            // Translation is read in window coordinates here, while the end handler reads it in
            // the presented view.
            var translation = panGesture.TranslationInView(null);
            
            UpdateInteractionControllerProgress(verticalTranslation: translation.Y);
        }

        void UpdateInteractionControllerProgress(NFloat verticalTranslation)
        {
            if (PresentedView is null)
            {
                return;
            }
            
            // Progress is drag distance over sheet height: a 150-point drag on a 300-point sheet
            // gives 0.5.
            var progress = verticalTranslation / PresentedView.Bounds.Height;
            
            _interactionController?.UpdateInteractiveTransition(progress);
        }

        void ProcessPanGestureEnded(UIPanGestureRecognizer panGesture)
        {
            var velocity = panGesture.VelocityInView(PresentedView);
            var translation = panGesture.TranslationInView(PresentedView);
            EndInteractiveTransition(verticalVelocity: velocity.Y, verticalTranslation: translation.Y);
        }

        void EndInteractiveTransition(NFloat verticalVelocity, NFloat verticalTranslation)
        {
            if (PresentedView is null)
            {
                return;
            }
            
            // The sign is opposite to the velocity's, and velocity squared is always positive, so
            // the projection always moves further in the direction of the fling.
            var decelerationRate = 800.0 * (verticalVelocity > 0 ? -1.0 : 1.0);
            // Take a 300-point sheet dragged 100 points. At 400 points/s downward the rate is -800
            // and the projection is 100 + 100 = 200, about 0.67 of the height, so the dismissal
            // finishes. At 400 points/s upward the projection is 100 - 100 = 0, so it cancels.
            var projectedPosition = verticalTranslation - 0.5 * verticalVelocity * verticalVelocity / decelerationRate;
            
            bool isLessThanHalfWay = projectedPosition / PresentedView.Bounds.Height < 0.5;
            
            EndInteractiveTransition(isCancelled: isLessThanHalfWay);
        }

        void ProcessPanGestureCancelled(UIPanGestureRecognizer panGesture)
        {
            // A cancelled pan always rolls the sheet back.
            EndInteractiveTransition(isCancelled: true);
        }

        void EndInteractiveTransition(bool isCancelled)
        {
            if (isCancelled)
            {
                _interactionController?.CancelInteractiveTransition();
            }
            else if (_dismissalHandler.CanBeDismissed is false)
            {
                /// This seems to be useless.
                /// Anyway, not sure if it may have impact on future, so leaving as this.
                _interactionController?.CancelInteractiveTransition();
            }
            else
            {
                _interactionController?.FinishInteractiveTransition();
            }
            
            // Cleared in every branch so the next drag creates a fresh controller through
            // StartInteractiveTransition.
            _interactionController = null;
        }
        
        void ApplyStyle()
        {
            // IsViewLoaded is checked first so styling never forces the presented view to load.
            if (PresentedViewController.IsViewLoaded is false || PresentedViewController.View is null)
            {
                return;
            }
            
            if (HeaderView is not null)
            {
                HeaderView.Layer.Mask = null;
            }
            
            PresentedViewController.View.Layer.CornerRadius = (NFloat)_configuration.CornerRadius;
            // Only the two top corners are rounded, since the sheet's bottom sits on the
            // container's bottom edge.
            PresentedViewController.View.Layer.MaskedCorners = CoreAnimation.CACornerMask.MinXMinYCorner | CoreAnimation.CACornerMask.MaxXMinYCorner;
        }

        void AddSubviews()
        {
            if (ContainerView is null)
            {
                return;
            }
            
            // The shading is added first so the header, added next, lies above it.
            AddShadow(ContainerView);
            AddPullBarIfNeeded(ContainerView);
        }

        void AddPullBarIfNeeded(UIView containerView)
        {
            if (_configuration.HeaderView is not {} headerView )
            {
                return;
            }

            // We want pull bar to span to the side edges of presented view
            var rect = headerView.Frame;
            // Only the width changes; the header keeps its origin and height, and its vertical
            // position is later set relative to the sheet's top.
            headerView.Frame = new CGRect(rect.Location, new CGSize(containerView.Frame.Width, rect.Height));
            containerView.AddSubview(headerView);
            // Stored so layout, animation and removal can reach the header.
            HeaderView = headerView;
        }

        void AddShadow(UIView containerView)
        {
            var shadowView = new UIView();
            shadowView.BackgroundColor = _configuration.ShadowConfiguration.BackgroundColor;
            containerView.AddSubview(shadowView);
            // Covers the whole container; a tap dismisses only when DismissIfPossible allows it.
            shadowView.Frame = containerView.Bounds;
            var gesture = new UITapGestureRecognizer(action: HandleShadingViewTapGesture);
            shadowView.AddGestureRecognizer(gesture);
            ShadingView = shadowView;
        }
        
        void HandleShadingViewTapGesture()
        {
            DismissIfPossible();
        }
        
        void RemoveSubviews()
        {
            ShadingView?.RemoveFromSuperview();
            // Cleared after removal so later layout and animation calls skip these views.
            ShadingView = null;
            
            HeaderView?.RemoveFromSuperview();
            HeaderView = null;
        }

        CGRect TargetFrameForPresentedView()
        {
            if (ContainerView is null)
            {
                // Without a container an empty frame is returned.
                return default(CGRect);
            }
            
            // Falls back to the cached insets when the presented view is not in a window.
            var edgeInsets = PresentedView?.Window?.SafeAreaInsets ?? _cachedInsets;
            var height = PresentedViewController.PreferredContentSize.Height + edgeInsets.Bottom;
            
            //  Calculate the total height of the presented view
            var topMaxOffsetY = ContainerView.Bounds.Height - edgeInsets.Top;
            if (HeaderView is not null)
            {
                topMaxOffsetY -= HeaderView.Frame.Height;
            }

            // Take a container 800 high with top inset 47, bottom inset 34, header 20 and
            // preferred height 300. The height is 334 and the cap is 733, giving a frame at y 466
            // that is 334 high. A preferred height of 900 is capped to 733, putting the top at y
            // 67.
            var selfHeight = (NFloat)Math.Min(height, topMaxOffsetY);
        
            // The sheet is pinned to the container's bottom at full width, with y and height
            // rounded up to whole pixels for the main screen.
            return new CGRect(0, ScreenScaleHelpers.PixelCeiled(ContainerView.Bounds.Height - selfHeight), ContainerView.Bounds.Width, ScreenScaleHelpers.PixelCeiled(selfHeight));
            
        }

        void UpdatePresentedViewSize()
        {
            if (PresentedView is null)
            {
                return;
            }
            
            var currentFrame = PresentedView.Frame;
            var targetFrame = TargetFrameForPresentedView();
            
            // The tolerance comparison avoids reassigning the frame, and moving the header, for
            // tiny differences on every layout pass.
            if (!currentFrame.IsAlmostEqual(targetFrame))
            {
                PresentedView.Frame = targetFrame;
                
                if (HeaderView is not null)
                {
                    // The header's bottom overlaps the sheet's top by one pixel.
                    HeaderView.Frame = new CGRect(
                        x: HeaderView.Frame.X,
                        y: PresentedView.Frame.GetMinY() - HeaderView.Frame.Height + ScreenScaleHelpers.GetPixelSize(), // Fixes not well placed pull bar on iPhone X/XS (iOS 11). It may be required to change this rule in the future
                        width: HeaderView.Frame.Width,
                        height: HeaderView.Frame.Height);
                }
            }
        }

        bool DismissIfPossible()
        {
            // Taps during presentation or dismissal, or when the handler refuses, do nothing; the
            // return value reports whether dismissal was requested.
            var shouldDismiss = _state == State.Presented && _dismissalHandler.CanBeDismissed;
            
            if (shouldDismiss)
            {
                _dismissalHandler.PerformDismissal(animated: true);
            }
            
            return shouldDismiss;
        }
        
        [Export("scrollViewDidScroll:")]
        public void Scrolled(UIScrollView scrollView)
        {
            // When scrolled past the top and the content height matches the frame height less the
            // vertical insets, the bounds are reset to the top inset so content that fits does not
            // drift.
            if (ScrollViewHelpers.IsContentOriginInBounds(scrollView) != true)
            {
                if ((scrollView.ContentSize.Height).IsAlmostEqual(scrollView.Frame.Height - scrollView.AdjustedContentInset.VerticalInsets()))
                {
                    scrollView.Bounds = new CGRect(x: scrollView.Bounds.X, y: -scrollView.AdjustedContentInset.Top, width: scrollView.Bounds.Width, height: scrollView.Bounds.Height);
                }
            }
            
            var translation = _scrollViewTranslation;
            // Suppose translations arrive as 10, 30 and 50, with overlay dragging starting at the
            // second callback. The first callback stores 10 as the last pre-drag value, and the
            // next two each add 20, giving 40: the same as 50 minus 10 used at drag end.
            _scrollViewTranslation = scrollView.PanGestureRecognizer.TranslationInView(scrollView).Y;
            
            // Recomputed on each callback, so it can switch on or off within one drag.
            _didStartDragging = ShouldDragOverlay(scrollView);
            if (_didStartDragging)
            {
                StartInteractiveTransitionIfNeeded();

                _overlayTranslation += _scrollViewTranslation - translation;
                // Pins the content at its top inset so it stays still while the sheet follows the
                // finger.
                scrollView.Bounds = new CGRect(
                    x: scrollView.Bounds.X,
                    y: -scrollView.AdjustedContentInset.Top,
                    width: scrollView.Bounds.Width,
                    height: scrollView.Bounds.Height);

                UpdateInteractionControllerProgress(verticalTranslation: _overlayTranslation);
            }
            else
            {
                _lastTranslationBeforeDragging = scrollView.PanGestureRecognizer.TranslationInView(scrollView);
            }
        }

        [Export("scrollViewWillBeginDragging:")]
        public void DraggingStarted(UIScrollView scrollView)
        {
            _isDragging = true;
        }
        
        [Export("scrollViewWillEndDragging:withVelocity:targetContentOffset:")]
        public void WillEndDragging(UIScrollView scrollView, CGPoint velocity, ref CGPoint targetContentOffset)
        {
            if (_didStartDragging)
            {
                var panVelocity = scrollView.PanGestureRecognizer.VelocityInView(scrollView);
                var translation = scrollView.PanGestureRecognizer.TranslationInView(scrollView);
                // A drag that moved the overlay goes through the same fling projection as the
                // sheet pan, using only the translation since overlay dragging began.
                EndInteractiveTransition(verticalVelocity: panVelocity.Y, verticalTranslation: translation.Y - _lastTranslationBeforeDragging.Y);
            }
            else
            {
                // Otherwise any transition that was started is rolled back.
                EndInteractiveTransition(isCancelled: true);
            }
                
            // All drag tracking is reset so the next drag starts from zero.
            _overlayTranslation = 0;
            _scrollViewTranslation = 0;
            _lastTranslationBeforeDragging = default(CGPoint);
            _didStartDragging = false;

            _isDragging = false;
        }
        
        
        void StartInteractiveTransitionIfNeeded()
        {
            // Scroll callbacks arrive many times per drag; this guard keeps one transition for the
            // whole drag.
            if (_interactionController is not null)
            {
                return;
            }
            
            StartInteractiveTransition();
        }

        bool ShouldDragOverlay(UIScrollView scrollView)
        {
            // Requires a finger on the scroll view, an active drag and no navigation transition.
            if (scrollView.Tracking is false || IsInteractiveTransitionCanBeHandled() is false)
            {
                return false;
            }

            var transitionProgress = _interactionController?.PercentComplete;
            if (transitionProgress is not null)
            {
                // Once progress is past zero, the overlay keeps following the finger even when it
                // moves up, so dragging back shrinks the progress. At zero progress it uses the
                // same start condition as below.
                return transitionProgress.Value.IsAlmostEqual(0) is false || (scrollView.IsContentOriginInBounds() && scrollView.ScrollsDown());
            }
            
            // Starts only when the content is at or above its top and the finger is not moving up.
            return scrollView.IsContentOriginInBounds() && scrollView.ScrollsDown();
        }

        [Export("gestureRecognizerShouldBegin:")]
        public bool ShouldBegin(UIGestureRecognizer recognizer)
        {
            if (recognizer is not UIPanGestureRecognizer panGesture)
            {
                return false;
            }

            // Gesture direction:
            // up –– swipe up
            // down -- swipe down
            var direction = panGesture.TranslationInView(PresentedView);
            
            // Only downward pans begin, and only while fully presented; a zero vertical
            // translation is rejected too.
            return _state == State.Presented && direction.Y > 0;
        }
        
        [Export("gestureRecognizer:shouldRequireFailureOfGestureRecognizer:")]
        public bool ShouldRequireFailureOf(UIGestureRecognizer gestureRecognizer, UIGestureRecognizer otherGestureRecognizer)
        {
            // The sheet pan waits for the tracked scroll view's pan to fail, so drags inside the
            // content are handled by the scroll callbacks rather than this gesture.
            if (otherGestureRecognizer == _trackedScrollView?.PanGestureRecognizer)
            {
                return true;
            }
            return false;
        }

        // Called when touched point lands on the gesture's view
        [Export("gestureRecognizer:shouldReceiveTouch:")]
        public bool ShouldReceiveTouch(UIGestureRecognizer recognizer, UITouch touch)
        {
            // Touches are refused during pushes and pops so no pan starts mid-navigation.
            return _isNavigationTransitionInProgress is false;
        }
        
        [Export("navigationController:didShowViewController:animated:")]
        public void DidShowViewController(UINavigationController navigationController, UIViewController viewController, bool animated)
        {
            _isNavigationTransitionInProgress = false;
            // The newly shown controller's scroll view replaces the tracked one if it supplies
            // one; otherwise the previous one stays tracked.
            TrackScrollView(viewController);
        }
        
        [Export("navigationController:willShowViewController:animated:")]
        public void WillShowViewController(UINavigationController navigationController, UIViewController viewController, bool animated)
        {
            _isNavigationTransitionInProgress = true;
        }

        void TrackScrollView(UIViewController viewController)
        {
            if (viewController is not IScrollableBottomSheetPresentedController controller ||
                controller.ScrollView is not { } scrollView)
            {
                return;
            }
            
            // This also fixes inf loop
            scrollView.AlwaysBounceVertical = true;
            
            // Leaving the previous scroll view's delegates before joining the new one keeps
            // callbacks coming from a single scroll view.
            _trackedScrollView?.MulticastingDelegate().RemoveDelegate(this);
            scrollView.MulticastingDelegate().AddDelegate(this);
            _trackedScrollView = scrollView;
        }

        #region IUIViewControllerAnimatedTransitioning
        
        public double TransitionDuration(IUIViewControllerContextTransitioning transitionContext)
        {
            // Also used as the duration of the animation below, against which percent-driven
            // progress is measured.
            return 0.3;
        }

        public void AnimateTransition(IUIViewControllerContextTransitioning transitionContext)
        {
            var fromViewController = transitionContext.GetViewControllerForKey(UITransitionContext.FromViewControllerKey);
            var toViewController = transitionContext.GetViewControllerForKey(UITransitionContext.ToViewControllerKey);
            
            if (fromViewController?.View is not { } fromView ||
                toViewController?.View is not { } toView)
            {
                return;
            }
            
            // One animator serves both directions; IsBeingPresented on the destination controller
            // selects presentation.
            bool isPresenting = toViewController.IsBeingPresented;
            var presentedView = isPresenting ? toView : fromView;
            var containerView = transitionContext.ContainerView;
            
            // There was some issue with the presented view height calculation when the visual content
            // inside it is not yet layout.
            //
            // The issue happens because the transition succeeds with wrong opened height, but then
            // if user taps the shading view to interactively dismiss the presented view, it
            // would be animated to the proper height.
            //
            // This unexpected/flickering animation can be avoided if we layout the presented view
            // beforehand. This could be performed without proper await/suspend async support.
            if (isPresenting)
            {
                containerView.AddSubview(toView);
                // The view is sized to the container so it can lay out, then immediately set to
                // the offscreen or target frame below.
                toView.Frame = containerView.Bounds;
            }
            
            // prepare layout
            fromView.LayoutIfNeeded(); //prepares frame, bounds and traits
            toView.LayoutIfNeeded();

            var frameInContainer = FrameOfPresentedViewInContainerView;
            // Sits just below the container's bottom edge, with the from view's size.
            var offscreenFrame = new CGRect(new CGPoint(0.0, containerView.Bounds.Height), fromView.Frame.Size);
            
            // Presentation starts offscreen and ends at the target frame; dismissal runs the
            // reverse.
            presentedView.Frame = isPresenting ? offscreenFrame : frameInContainer;
            
            // (Step1) Put behind Overlay behind header (in order to avoid broken corners with the final view)
            if (HeaderView is not null)
            {
                HeaderView.Frame = new CGRect(
                    x: HeaderView.Frame.X,
                    y: presentedView.Frame.GetMinY() - HeaderView.Frame.Height + ScreenScaleHelpers.GetPixelSize(), // Fixes not well placed pull bar on iPhone X/XS (iOS 11). It may be required to change this rule in the future
                    width: HeaderView.Frame.Width,
                    height: HeaderView.Frame.Height);
            }
            
            // Fading out after adding the views but before animation lets us squeeze the animations
            // into iOS 13 UIModalPresentationStyle interactive swipe to dismiss and snapshot transitions.
            // Needs to be done after bringing up the Dimming view, otherwise the transition will fail
            if (ShadingView is not null)
            {
                // The shading starts transparent when presenting and opaque when dismissing, then
                // fades to the opposite value in the animation.
                ShadingView.Alpha = isPresenting ? 0 : 1;
            }
            
            ApplyStyle();
            
            // animate
            var transitionDuration = TransitionDuration(transitionContext);
            var delay = 0.0;
            // Interactive transitions use a linear curve so the finger's progress maps evenly onto
            // the animation.
            var options = transitionContext.IsInteractive ? UIViewAnimationOptions.CurveLinear : UIViewAnimationOptions.CurveEaseInOut;
            
            // Step 1: Move main views into their places
            UIView.Animate(transitionDuration,
                 delay,
                 options,
                () =>
                {
                    presentedView.Frame = isPresenting ? frameInContainer : offscreenFrame;
                    
                    //Current Fix: move it here to affect interactive animation
                    if (HeaderView is not null)
                    {
                        HeaderView.Frame = new CGRect(
                            x: HeaderView.Frame.X,
                            y: presentedView.Frame.GetMinY() - HeaderView.Frame.Height + ScreenScaleHelpers.GetPixelSize(),
                            width: HeaderView.Frame.Width,
                            height: HeaderView.Frame.Height);
                    }
                    
                    if (ShadingView is not null)
                    {
                        ShadingView.Alpha = isPresenting ? 1: 0;
                    }
                },
                () =>
                {
                    // Reports the cancel status back to UIKit; a cancelled interactive dismissal
                    // then reaches DismissalTransitionDidEnd with completed false and returns to
                    // Presented.
                    transitionContext.CompleteTransition(!transitionContext.TransitionWasCancelled);
                    if (UIDevice.CurrentDevice.CheckSystemVersion(13, 0) && transitionContext.TransitionWasCancelled) // prevents the double slider animations on iOS13 on accidental dismisses
                    {
                        // Does some weird stuff to fix the location of the from view after an interactive dismissal gets cancelled.
                        var tempFrame = fromView.Frame;
                        fromView.Frame = new CGRect();
                        fromView.Frame = tempFrame;
                    }
                });
        }
        #endregion
    }




    /// <summary>
    /// Holds a visibility flag and a height, which defaults to 20.
    /// </summary>
    public struct PullBarConfiguration
    {
        public bool Visible { get; set; }
        public float Height { get; set; }

        public PullBarConfiguration(bool visible, float height = 20.0f) {
            Visible = visible;
            Height = height;
        }
    }
    
    public class ShadowConfiguration
    {
        public UIColor BackgroundColor { get; set; }

        public ShadowConfiguration(UIColor? backgroundColor = null)
        {
            if (backgroundColor is null)
            {
                // A null color falls back to black at 60 percent opacity.
                BackgroundColor = UIColor.Black.ColorWithAlpha(0.6f);
            }
            else
            {
                BackgroundColor = backgroundColor;
            }
        }
    }
}
