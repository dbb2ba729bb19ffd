// Stand-in for the SolmeTix.Extended framework's iOS part, which is served nowhere: a small working replacement
// with only the members that the built files, the example and the tests call. A page is a view controller
// bound to its view model until FrameBinder.Unbind releases it.
using System.Runtime.CompilerServices;
using SolmeTix.Extended.Core;
using UIKit;

namespace SolmeTix.Extended.iOS
{
    public class GlobalNavigationManager : IGlobalNavigationManager
    {
        public object CurrentView { get; set; }
    }

    public static class iOSPageHelper
    {
        public static UIViewController InstantiatePageViewController<T>() where T : ExtendedPageVM, new()
        {
            var controller = new UIViewController();
            FrameBinder.Bindings.AddOrUpdate(controller, new T());
            return controller;
        }
    }

    public static class FrameBinder
    {
        internal static readonly ConditionalWeakTable<UIViewController, ExtendedPageVM> Bindings = new();

        public static void Unbind(UIViewController controller)
        {
            Bindings.Remove(controller);
        }
    }

    public static class UIViewControllerOverrides
    {
        public static void SetBundle(UIViewController controller, IPageVMBundle bundle)
        {
            GetViewModel(controller).Bundle = bundle;
        }

        /// <summary>
        /// Null once the page is unbound.
        /// </summary>
        public static ExtendedPageVM GetViewModel(UIViewController controller) =>
            FrameBinder.Bindings.TryGetValue(controller, out var viewModel) ? viewModel : null;
    }

    public static class IOSWindowResolver
    {
        public static UIWindow GetWindow(UIApplication application) => application.KeyWindow;
    }
}
