/*
 * Opens, replaces and closes native bottom sheets on top of whatever GlobalNavigationManager
 * currently shows. Each public method first resolves the topmost presented controller from the
 * manager's current view. New pages are created as page view controllers carrying an optional
 * bundle and are wrapped in NativeBottomSheetNavigationController with a configuration from the
 * stylization service. The close methods dismiss the topmost controller and do the follow-up work
 * in the dismissal completion, using a presenter captured beforehand.
 */
using System;
using Foundation;
using UIKit;
using SolmeTix.Extended.iOS;
using SolmeTix.Extended.Core;
using SolmeTix.BottomSheet.iOS.Extensions;

namespace SolmeTix.BottomSheet.iOS
{
    public class BottomSheetNavigationService : IBottomSheetNavigationService
    {
        /// <summary>
        /// Throws if the manager is not a GlobalNavigationManager or nothing is on screen;
        /// otherwise the new sheet is presented over the topmost controller.
        /// </summary>
        public void OpenNewBottomSheet<T>(IGlobalNavigationManager navigationManager, Action<IPageVMBundle> inflateBundle = null) where T : ExtendedPageVM, new()
        {
            if (!(navigationManager is GlobalNavigationManager globalNavigationManager))
            {
                throw new Exception("Для показа BottomSheet необходимо использовать GlobalNavigationManager");
            }

            // The manager's current view may already be covered by presented controllers, so the
            // walk to the topmost one decides who presents the sheet.
            var currentController = CurrentController(globalNavigationManager);
            if (currentController == null)
            {
                throw new Exception("В текущем навигационном стеке, отсутствует ViewController");
            }

            Log.Message(currentController.ToString());

            var controller = iOSPageHelper.InstantiatePageViewController<T>();
            var pageBundle = BundleHelper.CreateBundle(inflateBundle);
            var configuration = GetConfiguration();
            // A null bundle means no inflateBundle action was given, so nothing is attached to the
            // new page.
            if (pageBundle != null)
            {
                UIViewControllerOverrides.SetBundle(controller, pageBundle);
            }

            // The sheet is presented from the current controller's navigation controller when it
            // has one, else from the controller itself.
            var sheet = CreateNavigationController(controller, configuration);
            (currentController.NavigationController ?? currentController).PresentBottomSheet(sheet);
        }

        /// <summary>
        /// Dismisses the topmost controller, then either pushes the new page onto a navigation
        /// stack (addToBackStack) or presents it modally from that navigation controller.
        /// </summary>
        public void CloseAndShowView<T>(
            IGlobalNavigationManager globalNavigationManager,
            bool addToBackStack,
            Action<IPageVMBundle> inflateBundle = null,
            bool animated = true) where T : ExtendedPageVM, new()
        {
            if (!(globalNavigationManager is GlobalNavigationManager manager))
            {
                throw new Exception("Для показа BottomSheet необходимо использовать GlobalNavigationManager");
            }

            var current = CurrentController(manager);
            if (current == null)
            {
                throw new Exception("В текущем навигационном стеке, отсутствует ViewController");
            }

            var bundle = BundleHelper.CreateBundle(inflateBundle);
            var newController = iOSPageHelper.InstantiatePageViewController<T>();
            if (bundle != null)
            {
                UIViewControllerOverrides.SetBundle(newController, bundle);
            }

            // Read before dismissing, while the current controller is still presented; a sheet
            // presented through its navigation controller has no presenter of its own, hence the
            // second lookup.
            var presenter = current.PresentingViewController ?? current.NavigationController?.PresentingViewController;
            current.DismissViewController(true, () =>
            {
                // Pushing needs a navigation controller, so the presenter itself, its navigation
                // controller, its selected tab, then the window's top navigation controller are tried
                // in turn.
                var navigationController =
                    presenter as UINavigationController
                    ?? presenter?.NavigationController
                    ?? (presenter as UITabBarController)?.SelectedViewController as UINavigationController
                    ?? TopNavigationController();
                // Example: a sheet presented by a tab bar whose selected tab is a navigation
                // controller pushes the page onto that tab's stack.
                if (addToBackStack)
                {
                    navigationController.PushViewController(newController, animated);
                }
                else
                {
                    navigationController.PresentViewController(newController, animated, null);
                }
            });
        }

        /// <summary>
        /// Replaces the topmost sheet with a new one; the new sheet is built and presented in the
        /// completion, so it appears only after the old one has gone.
        /// </summary>
        public void CloseAndShowNewBottomSheet<T>(
            IGlobalNavigationManager globalNavigationManager,
            Action<IPageVMBundle> inflateBundle = null) where T : ExtendedPageVM, new()
        {
            if (!(globalNavigationManager is GlobalNavigationManager manager))
            {
                throw new Exception("Для показа BottomSheet необходимо использовать GlobalNavigationManager");
            }

            var current = CurrentController(manager);
            if (current == null)
            {
                throw new Exception("В текущем навигационном стеке, отсутствует ViewController");
            }

            var presenter = current.PresentingViewController ?? current.NavigationController?.PresentingViewController;
            current.DismissViewController(true, () =>
            {
                // Without a captured presenter the window's top navigation controller presents the
                // replacement.
                var parent = presenter ?? TopNavigationController();
                var controller = iOSPageHelper.InstantiatePageViewController<T>();
                var bundle = BundleHelper.CreateBundle(inflateBundle);
                var configuration = GetConfiguration();
                if (bundle != null)
                {
                    UIViewControllerOverrides.SetBundle(controller, bundle);
                }

                var sheet = CreateNavigationController(controller, configuration);
                parent.PresentBottomSheet(sheet);
            });
        }

        private static NativeBottomSheetNavigationController CreateNavigationController(
            UIViewController root,
            BottomSheetConfiguration configuration)
        {
            return new NativeBottomSheetNavigationController(root, configuration);
        }

        /// <summary>
        /// A registered stylization service supplies the configuration; no registration or a null
        /// result both fall back to a default configuration with no header.
        /// </summary>
        private static BottomSheetConfiguration GetConfiguration()
        {
            var configuration = Service<IBottomSheetStylizationService>.HasEntry()
                ? Service<IBottomSheetStylizationService>.GetInstance().GetBottomSheetConfiguration()
                : null;
            return configuration ?? new BottomSheetConfiguration();
        }

        private UINavigationController TopNavigationController()
        {
            var window = GetKeyWindow();
            return TopNavigationController(window);
        }

        private UIWindow GetKeyWindow()
        {
            return IOSWindowResolver.GetWindow(UIApplication.SharedApplication);
        }

        /// <summary>
        /// Возвращает NavigationController с которым начинается цепочка показа
        /// </summary>
        private UINavigationController TopNavigationController(UIWindow window)
        {
            // A missing window or root controller is treated as a setup error and throws.
            var root = window?.RootViewController;
            if (root == null)
            {
                throw new InvalidOperationException(
                    "Connect the SolmeTix UI scene before opening a bottom sheet.");
            }

            // Returns the root when it is a navigation controller, else a navigation controller
            // presented by the root, else null.
            return root as UINavigationController ?? root.PresentedViewController as UINavigationController;
        }

        /// <summary>
        /// Dismisses the topmost controller only if it is a bottom sheet, and hands the bundle to
        /// the view model of the page underneath.
        /// </summary>
        public void CloseBottomSheet(IGlobalNavigationManager globalNavigationManager, Action<IPageVMBundle> inflateBundle = null)
        {
            if (!(globalNavigationManager is GlobalNavigationManager manager))
            {
                throw new InvalidOperationException("Bottom sheets require GlobalNavigationManager.");
            }

            var current = CurrentController(manager);
            // Closing is silently skipped when something other than a sheet is on top.
            if (!(current is NativeBottomSheetNavigationController))
            {
                return;
            }

            // When a nested bottom sheet creates a navigation controller, the
            // child receiver is its initial content. Its presenter is the
            // content of the parent navigation controller. A directly presented
            // page remains supported as the non-nested fallback. A tab bar controller presents for
            // its selected tab.
            var source = (current.PresentingViewController as UITabBarController)?.SelectedViewController
                ?? current.PresentingViewController;
            // Example: a sheet over a navigation controller showing page P returns to P's view
            // model; if the source is not a navigation controller, its own view model is used.
            var receiver = source is UINavigationController sourceNavigation && sourceNavigation.TopViewController != null
                ? UIViewControllerOverrides.GetViewModel(sourceNavigation.TopViewController)
                : null;
            receiver ??= source != null ? UIViewControllerOverrides.GetViewModel(source) : null;
            // The bundle is created before the dismissal; ReturnArguments runs only when an
            // inflateBundle action was supplied and a receiver was found.
            var bundle = BundleHelper.CreateBundle(inflateBundle);
            current.DismissViewController(true, () =>
            {
                if (inflateBundle != null)
                {
                    receiver?.ReturnArguments(bundle);
                }
            });
        }

        /// <summary>
        /// Starts at the manager's current view and follows PresentedViewController to the last
        /// link; null if the current view is not a UIViewController.
        /// </summary>
        private static UIViewController CurrentController(GlobalNavigationManager manager)
        {
            var controller = manager.CurrentView as UIViewController;
            while (controller?.PresentedViewController != null)
            {
                controller = controller.PresentedViewController;
            }

            return controller;
        }
    }
}
