// Stand-in for iOS UIKit, which can't run here: only the members that the built files, the example and the
// tests call, doing synchronously what UIKit does with them. Nothing is drawn: views are frames in a tree,
// and a sheet resolves its detent against its window's height less the window's top safe area.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace UIKit
{
    public struct UIEdgeInsets
    {
        public static readonly UIEdgeInsets Zero = new UIEdgeInsets();

        public nfloat Top;
        public nfloat Left;
        public nfloat Bottom;
        public nfloat Right;

        public UIEdgeInsets(nfloat top, nfloat left, nfloat bottom, nfloat right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }
    }

    public enum UIModalPresentationStyle
    {
        FullScreen,
        PageSheet,
        FormSheet
    }

    public interface IUIContentContainer
    {
    }

    public class UIScreen : NSObject
    {
        public static UIScreen MainScreen { get; } = new UIScreen();

        /// <summary>
        /// The stand-in device has a 3x display.
        /// </summary>
        public nfloat Scale => 3;
    }

    public class UIApplication : NSObject
    {
        public static UIApplication SharedApplication { get; } = new UIApplication();

        public UIWindow KeyWindow { get; internal set; }
    }

    public class UIView : NSObject
    {
        private CGRect _frame;

        public UIView()
        {
        }

        public UIView(CGRect frame)
        {
            _frame = frame;
        }

        internal UIViewController ViewController { get; set; }

        public CGRect Frame
        {
            get => _frame;
            set
            {
                var resized = value.Width != _frame.Width || value.Height != _frame.Height;
                _frame = value;
                // A new size lays the controller's view out again, as UIKit's next layout pass does.
                if (resized)
                {
                    ViewController?.ViewDidLayoutSubviews();
                }
            }
        }

        public CGRect Bounds => new CGRect(0, 0, _frame.Width, _frame.Height);

        public UIView Superview { get; private set; }

        public UIWindow Window => this as UIWindow ?? Superview?.Window;

        /// <summary>
        /// A controller's view is inset by the controller's additional safe area.
        /// </summary>
        public virtual UIEdgeInsets SafeAreaInsets => ViewController?.AdditionalSafeAreaInsets ?? UIEdgeInsets.Zero;

        public void AddSubview(UIView view)
        {
            // Here, AddSubview only records the receiver as the view's Superview and keeps no
            // subview list, whereas UIKit adds the view to the receiver's subviews and takes it
            // out of any earlier superview first.
            view.Superview = this;
        }

        public void RemoveFromSuperview()
        {
            // Here, RemoveFromSuperview only clears Superview; with no subview list there is
            // nothing else to unlink.
            Superview = null;
        }
    }

    public class UIWindow : UIView
    {
        private readonly UIEdgeInsets _safeAreaInsets;
        private UIViewController _rootViewController;

        /// <summary>
        /// No device reports a safe area here, so the window is given one.
        /// </summary>
        public UIWindow(CGRect frame, UIEdgeInsets safeAreaInsets) : base(frame)
        {
            _safeAreaInsets = safeAreaInsets;
        }

        public override UIEdgeInsets SafeAreaInsets => _safeAreaInsets;

        public UIViewController RootViewController
        {
            get => _rootViewController;
            set
            {
                _rootViewController?.View.RemoveFromSuperview();
                _rootViewController = value;
                // A null root throws here when value.View is read, whereas UIKit's
                // rootViewController accepts nil.
                AddSubview(value.View);
                value.View.Frame = Bounds;
            }
        }

        public void MakeKeyAndVisible()
        {
            UIApplication.SharedApplication.KeyWindow = this;
        }
    }

    public class UINavigationBar : UIView
    {
        public UINavigationBar() : base(new CGRect(0, 0, 0, 44))
        {
        }
    }

    public class UIScrollView : UIView
    {
        public UIPanGestureRecognizer PanGestureRecognizer { get; } = new UIPanGestureRecognizer();
        public CGPoint ContentOffset { get; set; }
        public UIEdgeInsets AdjustedContentInset { get; set; }
    }

    public class UIPanGestureRecognizer : NSObject
    {
        /// <summary>
        /// No finger touches the stand-in screen, so a pan has no velocity.
        /// </summary>
        public CGPoint VelocityInView(UIView view) => new CGPoint();
    }

    public class UIViewController : NSObject, IUIContentContainer
    {
        private UIView _view;
        private UIViewController _presentedViewController;
        private UIViewController _presentingViewController;
        private UISheetPresentationController _sheetPresentationController;
        private CGSize _preferredContentSize;

        /// <summary>
        /// The view loads when first needed, and ViewDidLoad runs once.
        /// </summary>
        public UIView View
        {
            get
            {
                if (_view == null)
                {
                    _view = new UIView { ViewController = this };
                    ViewDidLoad();
                }

                return _view;
            }
        }

        public bool IsViewLoaded => _view != null;
        public bool IsBeingPresented { get; private set; }
        public bool IsBeingDismissed { get; private set; }
        public UIViewController ParentViewController { get; internal set; }
        public UIModalPresentationStyle ModalPresentationStyle { get; set; }
        public bool ModalInPresentation { get; set; }
        public UIEdgeInsets AdditionalSafeAreaInsets { get; set; }

        public UINavigationController NavigationController =>
            ParentViewController as UINavigationController ?? ParentViewController?.NavigationController;

        /// <summary>
        /// A page inside a navigation controller reports what is presented over that controller, and who
        /// presented it.
        /// </summary>
        public UIViewController PresentedViewController =>
            _presentedViewController ?? ParentViewController?.PresentedViewController;

        public UIViewController PresentingViewController =>
            _presentingViewController ?? ParentViewController?.PresentingViewController;

        /// <summary>
        /// Only a page sheet or a form sheet has one.
        /// </summary>
        public UISheetPresentationController SheetPresentationController =>
            ModalPresentationStyle == UIModalPresentationStyle.FullScreen
                ? null
                : _sheetPresentationController ??= new UISheetPresentationController(this);

        /// <summary>
        /// A new preferred size is told to the parent.
        /// </summary>
        public CGSize PreferredContentSize
        {
            get => _preferredContentSize;
            set
            {
                _preferredContentSize = value;
                ParentViewController?.PreferredContentSizeDidChangeForChildContentContainer(this);
            }
        }

        public virtual void ViewDidLoad()
        {
        }

        public virtual void ViewWillAppear(bool animated)
        {
        }

        public virtual void ViewDidLayoutSubviews()
        {
        }

        public virtual void ViewDidDisappear(bool animated)
        {
        }

        public virtual void PreferredContentSizeDidChangeForChildContentContainer(IUIContentContainer container)
        {
        }

        /// <summary>
        /// As in UIKit, a controller inside a container presents from the outermost one.
        /// </summary>
        public void PresentViewController(UIViewController viewControllerToPresent, bool animated, Action completionHandler)
        {
            if (ParentViewController != null)
            {
                ParentViewController.PresentViewController(viewControllerToPresent, animated, completionHandler);
                return;
            }

            _presentedViewController = viewControllerToPresent;
            viewControllerToPresent._presentingViewController = this;
            viewControllerToPresent.IsBeingPresented = true;
            var view = viewControllerToPresent.View;
            viewControllerToPresent.ViewWillAppear(animated);
            var window = View.Window;
            window?.AddSubview(view);
            if (viewControllerToPresent.SheetPresentationController is { } sheet)
            {
                sheet.InvalidateDetents();
            }
            else if (window != null)
            {
                view.Frame = window.Bounds;
            }

            viewControllerToPresent.ViewDidLayoutSubviews();
            viewControllerToPresent.IsBeingPresented = false;
            completionHandler?.Invoke();
        }

        /// <summary>
        /// As in UIKit, a presenter dismisses what it presents, and a presented controller, or a page in it,
        /// is dismissed by its presenter.
        /// </summary>
        public void DismissViewController(bool animated, Action completionHandler)
        {
            var dismissed = PresentedViewController ?? this;
            while (dismissed._presentingViewController == null && dismissed.ParentViewController != null)
            {
                dismissed = dismissed.ParentViewController;
            }

            var presenter = dismissed._presentingViewController;
            if (presenter == null)
            {
                return;
            }

            dismissed.IsBeingDismissed = true;
            dismissed.View.RemoveFromSuperview();
            dismissed.ViewDidDisappear(animated);
            dismissed.IsBeingDismissed = false;
            presenter._presentedViewController = null;
            dismissed._presentingViewController = null;
            completionHandler?.Invoke();
        }
    }

    public class UINavigationController : UIViewController
    {
        private readonly List<UIViewController> _viewControllers = new List<UIViewController>();
        private UIView _shownView;

        /// <summary>
        /// As UIKit's initializer does, the root goes in through SetViewControllers.
        /// </summary>
        public UINavigationController(UIViewController rootViewController)
        {
            SetViewControllers(new[] { rootViewController }, false);
        }

        public UINavigationBar NavigationBar { get; } = new UINavigationBar();
        public bool NavigationBarHidden { get; set; }
        public UIViewController[] ViewControllers => _viewControllers.ToArray();
        public UIViewController TopViewController => _viewControllers.LastOrDefault();

        public virtual void PushViewController(UIViewController viewController, bool animated)
        {
            ReplaceStack(_viewControllers.Append(viewController));
        }

        public virtual UIViewController PopViewController(bool animated)
        {
            if (_viewControllers.Count < 2)
            {
                return null;
            }

            var popped = TopViewController;
            ReplaceStack(_viewControllers.SkipLast(1));
            return popped;
        }

        public virtual UIViewController[] PopToRootViewController(bool animated)
        {
            var popped = _viewControllers.Skip(1).ToArray();
            ReplaceStack(_viewControllers.Take(1));
            return popped;
        }

        public virtual void SetViewControllers(UIViewController[] controllers, bool animated)
        {
            ReplaceStack(controllers);
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            ShowTopViewController();
        }

        public override void ViewDidLayoutSubviews()
        {
            base.ViewDidLayoutSubviews();
            if (_shownView != null)
            {
                _shownView.Frame = View.Bounds;
            }
        }

        private void ReplaceStack(IEnumerable<UIViewController> controllers)
        {
            var stack = controllers.ToList();
            foreach (var removed in _viewControllers.Except(stack))
            {
                removed.ParentViewController = null;
            }

            foreach (var controller in stack)
            {
                controller.ParentViewController = this;
            }

            _viewControllers.Clear();
            _viewControllers.AddRange(stack);
            ShowTopViewController();
        }

        /// <summary>
        /// A loaded navigation controller shows its top page, whose view loads and fills its own.
        /// </summary>
        private void ShowTopViewController()
        {
            var top = TopViewController;
            if (!IsViewLoaded || top == null || ReferenceEquals(top.View, _shownView))
            {
                return;
            }

            _shownView?.RemoveFromSuperview();
            _shownView = top.View;
            View.AddSubview(_shownView);
            _shownView.Frame = View.Bounds;
        }
    }

    /// <summary>
    /// Shows its selected tab.
    /// </summary>
    public class UITabBarController : UIViewController
    {
        private UIViewController _selectedViewController;

        public UIViewController SelectedViewController
        {
            get => _selectedViewController;
            set
            {
                _selectedViewController = value;
                value.ParentViewController = this;
                // The previously selected tab keeps this controller as its parent, and its view is
                // never detached, whereas UIKit takes the old tab's view out when the selection
                // changes.
                View.AddSubview(value.View);
                value.View.Frame = View.Bounds;
            }
        }
    }

    public class UIPresentationController : NSObject
    {
        internal UIPresentationController(UIViewController presentedViewController)
        {
            PresentedViewController = presentedViewController;
        }

        public UIViewController PresentedViewController { get; }
    }

    public class UISheetPresentationController : UIPresentationController
    {
        internal UISheetPresentationController(UIViewController presentedViewController) : base(presentedViewController)
        {
        }

        public UISheetPresentationControllerDelegate Delegate { get; set; }
        public bool PrefersGrabberVisible { get; set; }
        public bool PrefersEdgeAttachedInCompactHeight { get; set; }
        public bool PrefersScrollingExpandsWhenScrolledToEdge { get; set; }
        public bool WidthFollowsPreferredContentSizeWhenEdgeAttached { get; set; }
        public UISheetPresentationControllerDetent[] Detents { get; set; } = Array.Empty<UISheetPresentationControllerDetent>();

        public void AnimateChanges(Action changes)
        {
            // The changes run at once and are not animated, whereas UIKit animates the changes
            // made in the block.
            changes();
        }

        /// <summary>
        /// Resolves the first detent against the largest height the window allows and sizes the presented
        /// view with it; a sheet that is not presented has no window and stays as it is.
        /// </summary>
        public void InvalidateDetents()
        {
            var window = PresentedViewController.PresentingViewController?.View.Window;
            if (window == null)
            {
                return;
            }

            var maximum = window.Bounds.Height - window.SafeAreaInsets.Top;
            var height = Detents.Length == 0 ? maximum : Detents[0].Resolve(maximum);
            var preferredWidth = PresentedViewController.PreferredContentSize.Width;
            var width = WidthFollowsPreferredContentSizeWhenEdgeAttached && preferredWidth > 0 ? preferredWidth : window.Bounds.Width;
            PresentedViewController.View.Frame = new CGRect((window.Bounds.Width - width) / 2, window.Bounds.Height - height, width, height);
        }

        /// <summary>
        /// The user's swipe-down: as in UIKit, a sheet in modal presentation stays, the delegate may refuse,
        /// and a dismissal ends with the delegate's DidDismiss.
        /// </summary>
        public void SwipeDown()
        {
            if (PresentedViewController.ModalInPresentation || Delegate?.ShouldDismiss(this) == false)
            {
                return;
            }

            PresentedViewController.DismissViewController(true, () => Delegate?.DidDismiss(this));
        }
    }

    public class UISheetPresentationControllerDelegate : NSObject
    {
        public virtual bool ShouldDismiss(UIPresentationController presentationController) => true;

        public virtual void DidDismiss(UIPresentationController presentationController)
        {
        }
    }

    public interface IUISheetPresentationControllerDetentResolutionContext
    {
        nfloat MaximumDetentValue { get; }
    }

    public class UISheetPresentationControllerDetent : NSObject
    {
        private readonly Func<IUISheetPresentationControllerDetentResolutionContext, nfloat> _resolver;

        private UISheetPresentationControllerDetent(Func<IUISheetPresentationControllerDetentResolutionContext, nfloat> resolver)
        {
            _resolver = resolver;
        }

        /// <summary>
        /// The identifier is ignored here and only the resolver is kept, whereas UIKit stores it as
        /// the detent's identifier, which is what selectedDetentIdentifier matches against.
        /// </summary>
        public static UISheetPresentationControllerDetent Create(
            string identifier,
            Func<IUISheetPresentationControllerDetentResolutionContext, nfloat> resolver) =>
            new UISheetPresentationControllerDetent(resolver);

        internal nfloat Resolve(nfloat maximumDetentValue) => _resolver(new ResolutionContext(maximumDetentValue));

        private sealed class ResolutionContext : IUISheetPresentationControllerDetentResolutionContext
        {
            public ResolutionContext(nfloat maximumDetentValue)
            {
                MaximumDetentValue = maximumDetentValue;
            }

            public nfloat MaximumDetentValue { get; }
        }
    }

    public interface IUIViewControllerTransitionCoordinator
    {
        bool IsAnimated { get; }

        bool AnimateAlongsideTransition(
            Action<IUIViewControllerTransitionCoordinatorContext> animate,
            Action<IUIViewControllerTransitionCoordinatorContext> completion);
    }

    public interface IUIViewControllerTransitionCoordinatorContext
    {
        bool IsCancelled { get; }
    }

    /// <summary>
    /// Transitions end at once here, so no controller is ever mid-transition and none has a coordinator.
    /// </summary>
    public static class TransitionCoordinator_UIViewController
    {
        public static IUIViewControllerTransitionCoordinator GetTransitionCoordinator(UIViewController viewController) => null;
    }
}
