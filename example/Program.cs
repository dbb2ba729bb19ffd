/*
 * A console walk-through of the bottom sheet service: Main builds a 390 x 844 window whose root
 * navigation controller holds a home page, registers the module and a stylization with a 56 pt
 * header and no cancelling, and then drives six open, push, swap and close steps through the
 * service. After each step Report reads the same two static fields to print what is presented, the
 * sheet's top page and its bundle, the sheet height against the largest the window allows, and the
 * home stack. Report depends on Main having set those fields first.
 */
using System;
using System.Linq;
using CoreGraphics;
using SolmeTix.Extended.Core;
using SolmeTix.Extended.iOS;
using UIKit;

namespace SolmeTix.BottomSheet.iOS.Example
{
    public class HomeVM : ExtendedPageVM
    {
        /// <summary>
        /// Runs when a sheet over the home page closes with results; it turns steps 3 and 6 into
        /// visible "home page received" lines.
        /// </summary>
        public override void ReturnArguments(IPageVMBundle bundle)
        {
            Console.WriteLine($"   home page received: {Describe(bundle)}");
        }

        /// <summary>
        /// A null bundle prints "nothing", while an empty one prints an empty string; {seat: "A12"}
        /// becomes "seat=A12" and entries are joined with ", " in the dictionary's order.
        /// </summary>
        public static string Describe(IPageVMBundle bundle) =>
            bundle == null ? "nothing" : string.Join(", ", bundle.Select(entry => $"{entry.Key}={entry.Value}"));
    }

    /// <summary>
    /// The tickets, seats and payment view models add nothing; Report tells the pages apart only by
    /// these distinct type names.
    /// </summary>
    public class TicketsVM : ExtendedPageVM
    {
    }

    public class SeatsVM : ExtendedPageVM
    {
    }

    public class PaymentVM : ExtendedPageVM
    {
    }

    public class Stylization : IBottomSheetStylizationService
    {
        /// <summary>
        /// The header is 56 pt tall with zero width, and IsCancelable false should make the sheet
        /// modal in presentation, which Report prints as "cancelable: False".
        /// </summary>
        public BottomSheetConfiguration GetBottomSheetConfiguration() =>
            new BottomSheetConfiguration(new UIView(new CGRect(0, 0, 0, 56))) { Options = { IsCancelable = false } };
    }

    /// <summary>
    /// Does the host's part, as an app would, on the stand-ins of stubs/, then runs each job once.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// These are set once in Main and read by Report, which would throw if it ran before Main
        /// assigned them.
        /// </summary>
        private static UIWindow _window;
        private static UINavigationController _home;

        public static void Main()
        {
            var homePage = iOSPageHelper.InstantiatePageViewController<HomeVM>();
            _home = new UINavigationController(homePage);
            // An 844 pt tall window with a 47 pt top inset gives Report a largest sheet height of
            // 844 - 47 = 797.
            _window = new UIWindow(new CGRect(0, 0, 390, 844), new UIEdgeInsets(47, 0, 34, 0));
            _window.RootViewController = _home;
            _window.MakeKeyAndVisible();
            // The service finds the presenting page through CurrentView, and the tests expect an
            // exception when it is null.
            var manager = new GlobalNavigationManager { CurrentView = homePage };

            var batch = new CompositionBatch();
            new BottomSheetiOSModule().RegisterServices(batch);
            // It is registered after the module so that, with a batch that keeps the last factory
            // for each type, this stylization is the one the service gets.
            batch.Register<IBottomSheetStylizationService>(() => new Stylization());
            // It is fetched only after registration, because GetInstance throws
            // InvalidOperationException for a type that has no factory.
            var service = Service<IBottomSheetNavigationService>.GetInstance();

            Console.WriteLine("1. Open a sheet with the tickets page (preferred height 320)");
            service.OpenNewBottomSheet<TicketsVM>(manager, bundle => bundle["event"] = "Concert");
            // The sheet is the controller presented by the home navigation; the cast would throw
            // if the open step had presented nothing.
            var sheet = (UINavigationController)_home.PresentedViewController;
            // The size is set after the sheet is already open, so the sheet height must follow
            // later changes; with the 44 pt bar and 56 pt header the tests use as chrome, that is
            // 320 + 44 + 56 = 420 of 797.
            sheet.TopViewController.PreferredContentSize = new CGSize(0, 320);
            Report();

            Console.WriteLine("2. Push the seats page inside the sheet (preferred height 480)");
            var seats = iOSPageHelper.InstantiatePageViewController<SeatsVM>();
            // Once pushed, this page is on top and its 480 should set the height, for example 480
            // + 44 + 56 = 580.
            seats.PreferredContentSize = new CGSize(0, 480);
            sheet.PushViewController(seats, true);
            Report();

            Console.WriteLine("3. Close the sheet with results");
            // The seat result goes to the page beneath the sheet, here HomeVM, which prints it.
            service.CloseBottomSheet(manager, bundle => bundle["seat"] = "A12");
            Report();

            Console.WriteLine("4. Open the tickets sheet again and swap it for the seats page");
            service.OpenNewBottomSheet<TicketsVM>(manager);
            // The tickets sheet opened without an inflater, so its page's bundle is null; the new
            // seats page gets row=4 and has no preferred height, so only the chrome sets its
            // height.
            service.CloseAndShowNewBottomSheet<SeatsVM>(manager, bundle => bundle["row"] = 4);
            Report();

            Console.WriteLine("5. Close the sheet and push the payment page");
            // true adds the payment page to the home stack, so Report should show HomeVM >
            // PaymentVM with total=120 and nothing presented.
            service.CloseAndShowView<PaymentVM>(manager, true, bundle => bundle["total"] = 120);
            Report();

            Console.WriteLine("6. Close a sheet when none is open");
            // Nothing is presented at this point, and Report shows whether the home stack or the
            // pages changed.
            service.CloseBottomSheet(manager, bundle => bundle["seat"] = "B7");
            Report();
        }

        private static void Report()
        {
            if (_home.PresentedViewController is UINavigationController sheet)
            {
                // This expects the sheet's top page to be bound still, because GetViewModel gives
                // null for an unbound page and the next line would throw.
                var page = UIViewControllerOverrides.GetViewModel(sheet.TopViewController);
                var maximum = _window.Bounds.Height - _window.SafeAreaInsets.Top;
                Console.WriteLine($"   presented: {sheet.GetType().Name}, top page {page.GetType().Name}");
                Console.WriteLine($"   bundle the page got: {HomeVM.Describe(page.Bundle)}");
                // The maximum is the window height less the top safe area inset, the same bound
                // that the tests check heights against.
                Console.WriteLine($"   sheet height: {sheet.View.Frame.Height} of {maximum} (window {_window.Bounds.Height}), cancelable: {!sheet.ModalInPresentation}");
            }
            else
            {
                Console.WriteLine("   presented: nothing");
            }

            // Every page in the home stack must still be bound here, or GetType on a null view
            // model would throw.
            var stack = _home.ViewControllers.Select(page => UIViewControllerOverrides.GetViewModel(page).GetType().Name);
            // The home page is created without a bundle, so it prints "nothing" until a pushed
            // page such as PaymentVM becomes the top.
            var top = UIViewControllerOverrides.GetViewModel(_home.TopViewController);
            Console.WriteLine($"   home stack: {string.Join(" > ", stack)}, its top page got: {HomeVM.Describe(top.Bundle)}");
        }
    }
}
