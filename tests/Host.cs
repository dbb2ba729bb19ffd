/*
 * A base fixture for the tests: xUnit builds a new instance for each test, so every test gets a
 * fresh window, manager and home page. The service registrations live in static state that lasts
 * across tests, which is why the constructor re-registers the module and clears the stylization.
 * RecordingVM and its subclasses let tests see which page got results, and the helpers open a
 * sheet, make pages, read view models and read sheet heights.
 */
using System.Collections.Generic;
using CoreGraphics;
using SolmeTix.Extended.Core;
using SolmeTix.Extended.iOS;
using UIKit;
using Xunit;

// The framework's services and the key window are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolmeTix.BottomSheet.iOS.Tests
{
    public class RecordingVM : ExtendedPageVM
    {
        /// <summary>
        /// Every bundle passed to ReturnArguments is kept in call order, so Single() proves results
        /// arrived exactly once.
        /// </summary>
        public List<IPageVMBundle> Returned { get; } = new List<IPageVMBundle>();

        public override void ReturnArguments(IPageVMBundle bundle)
        {
            Returned.Add(bundle);
        }
    }

    public class HomeVM : RecordingVM
    {
    }

    public class SheetVM : RecordingVM
    {
    }

    public class NextVM : RecordingVM
    {
    }

    /// <summary>
    /// Configuration may be null, which lets a test register a service that gives no configuration,
    /// a case distinct from having no service.
    /// </summary>
    public class Stylization : IBottomSheetStylizationService
    {
        public BottomSheetConfiguration Configuration { get; set; }

        public BottomSheetConfiguration GetBottomSheetConfiguration() => Configuration;
    }

    /// <summary>
    /// The host's part, as an app does it: the module registered, a 390 x 844 key window with a 47 pt top
    /// safe area whose root navigation controller holds the home page, the manager's current view.
    /// </summary>
    public abstract class Host
    {
        protected readonly CompositionBatch Batch = new CompositionBatch();
        protected readonly GlobalNavigationManager Manager = new GlobalNavigationManager();
        protected readonly UIViewController Home = iOSPageHelper.InstantiatePageViewController<HomeVM>();
        protected readonly UINavigationController HomeNavigation;
        protected readonly IBottomSheetNavigationService Service;

        protected Host()
        {
            new BottomSheetiOSModule().RegisterServices(Batch);
            // A stylization that an earlier test registered would otherwise carry over, so each
            // test starts with the default configuration until it calls Style.
            Batch.Register<IBottomSheetStylizationService>(null);
            HomeNavigation = new UINavigationController(Home);
            var window = new UIWindow(new CGRect(0, 0, 390, 844), new UIEdgeInsets(47, 0, 34, 0));
            window.RootViewController = HomeNavigation;
            window.MakeKeyAndVisible();
            Manager.CurrentView = Home;
            Service = Service<IBottomSheetNavigationService>.GetInstance();
        }

        protected void Style(BottomSheetConfiguration configuration)
        {
            var stylization = new Stylization { Configuration = configuration };
            // Every lookup returns the same instance, so a test can change the configuration
            // afterwards; Style(null) registers a service whose configuration is null.
            Batch.Register<IBottomSheetStylizationService>(() => stylization);
        }

        protected NativeBottomSheetNavigationController Open<T>() where T : ExtendedPageVM, new()
        {
            Service.OpenNewBottomSheet<T>(Manager);
            // IsType both checks and casts, so the test fails here unless the open step left a
            // NativeBottomSheetNavigationController presented on the home navigation.
            return Assert.IsType<NativeBottomSheetNavigationController>(HomeNavigation.PresentedViewController);
        }

        protected static UIViewController Page<T>() where T : ExtendedPageVM, new() =>
            iOSPageHelper.InstantiatePageViewController<T>();

        protected static ExtendedPageVM ViewModel(UIViewController page) => UIViewControllerOverrides.GetViewModel(page);

        /// <summary>
        /// The height read here is the sheet view's frame height, the value SheetTests check
        /// against preferred height plus chrome.
        /// </summary>
        protected static double Height(UIViewController sheet) => sheet.View.Frame.Height;
    }
}
