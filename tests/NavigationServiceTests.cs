/*
 * Tests of the navigation service against the Host window: that the module registers it, where
 * each operation presents, pushes or dismisses, which page gets results, and how styling and
 * errors behave. Several tests run more than one open and close on the same home navigation, so
 * each step depends on the previous step having cleared the presented sheet.
 */
using System;
using System.Linq;
using SolmeTix.Extended.Core;
using UIKit;
using Xunit;

namespace SolmeTix.BottomSheet.iOS.Tests
{
    public class NavigationServiceTests : Host
    {
        private sealed class OtherManager : IGlobalNavigationManager
        {
        }

        [Fact]
        public void ModuleRegistersTheNavigationService()
        {
            // Clearing the entry first shows that it is the module's registration, not the
            // constructor's, that the assertion sees.
            Batch.Register<IBottomSheetNavigationService>(null);
            new BottomSheetiOSModule().RegisterServices(Batch);

            Assert.IsType<BottomSheetNavigationService>(Service<IBottomSheetNavigationService>.GetInstance());
        }

        [Fact]
        public void OpenPresentsThePageInASheetFromTheHomeNavigation()
        {
            Service.OpenNewBottomSheet<SheetVM>(Manager, bundle => bundle["event"] = "Concert");

            var sheet = Assert.IsType<NativeBottomSheetNavigationController>(HomeNavigation.PresentedViewController);
            Assert.Same(HomeNavigation, sheet.PresentingViewController);
            Assert.Equal("Concert", Assert.IsType<SheetVM>(ViewModel(sheet.TopViewController)).Bundle["event"]);
        }

        [Fact]
        public void SheetTakesTheStylizationConfigurationElseTheDefault()
        {
            var header = new UIView(new CoreGraphics.CGRect(0, 0, 0, 60));
            // Options is set through a nested initializer, so it changes the configuration's own
            // options object rather than replacing it.
            Style(new BottomSheetConfiguration(header) { Options = { IsCancelable = false } });
            var styled = Open<SheetVM>();
            // The header is expected to be added to the top page's view.
            Assert.Same(styled.TopViewController.View, header.Superview);
            Assert.True(styled.ModalInPresentation);
            Service.CloseBottomSheet(Manager);

            // There are three cases: a styled, non-cancelable sheet; a service giving a null
            // configuration; and no service at all. The last two are expected to fall back to a
            // cancelable sheet with no header inset.
            Style(null);
            var unstyled = Open<SheetVM>();
            Assert.False(unstyled.ModalInPresentation);
            Assert.Equal(0, (double)unstyled.TopViewController.AdditionalSafeAreaInsets.Top);
            Service.CloseBottomSheet(Manager);

            Batch.Register<IBottomSheetStylizationService>(null);
            Assert.False(Open<SheetVM>().ModalInPresentation);
        }

        [Fact]
        public void SheetOpenedFromASheetStacksAndClosesBackToIt()
        {
            var first = Open<SheetVM>();
            // Making the first sheet's page current is what should make the next sheet present
            // from that sheet instead of from the home navigation.
            Manager.CurrentView = first.TopViewController;

            Service.OpenNewBottomSheet<NextVM>(Manager);
            var second = Assert.IsType<NativeBottomSheetNavigationController>(first.PresentedViewController);
            Assert.Same(first, second.PresentingViewController);
            Assert.IsType<NextVM>(ViewModel(second.TopViewController));

            Service.CloseBottomSheet(Manager, bundle => bundle["seat"] = 12);
            Assert.Null(first.PresentedViewController);
            // Results go to the page beneath the closed sheet, the first sheet's page, and the
            // home page gets nothing.
            Assert.Equal(12, ((RecordingVM)ViewModel(first.TopViewController)).Returned.Single()["seat"]);
            Assert.Empty(((RecordingVM)ViewModel(Home)).Returned);
        }

        [Fact]
        public void CloseAndShowViewPushesOrPresentsFromThePresenter()
        {
            var sheet = Open<SheetVM>();
            Service.CloseAndShowView<NextVM>(Manager, true, bundle => bundle["order"] = 7);
            Assert.Null(sheet.PresentingViewController);
            Assert.Equal(7, Assert.IsType<NextVM>(ViewModel(HomeNavigation.TopViewController)).Bundle["order"]);
            // The stack has two entries because the pushed NextVM sits above the home page.
            Assert.Equal(2, HomeNavigation.ViewControllers.Length);

            Open<SheetVM>();
            // With false the page is presented from the home navigation, and the stack keeps its
            // two entries from the earlier push.
            Service.CloseAndShowView<HomeVM>(Manager, false);
            Assert.IsType<HomeVM>(ViewModel(HomeNavigation.PresentedViewController));
            Assert.Equal(2, HomeNavigation.ViewControllers.Length);
        }

        [Fact]
        public void CloseAndShowNewBottomSheetSwapsTheSheet()
        {
            var old = Open<SheetVM>();
            var oldPage = old.TopViewController;

            Service.CloseAndShowNewBottomSheet<NextVM>(Manager, bundle => bundle["step"] = 2);

            var swapped = Assert.IsType<NativeBottomSheetNavigationController>(HomeNavigation.PresentedViewController);
            Assert.NotSame(old, swapped);
            Assert.Null(old.PresentingViewController);
            // The old sheet's page is expected to be unbound once it is swapped away, so its view
            // model reads as null.
            Assert.Null(ViewModel(oldPage));
            Assert.Equal(2, Assert.IsType<NextVM>(ViewModel(swapped.TopViewController)).Bundle["step"]);
        }

        [Fact]
        public void CloseBottomSheetReturnsResultsOnlyWhenInflated()
        {
            var home = (RecordingVM)ViewModel(Home);
            Open<SheetVM>();
            Service.CloseBottomSheet(Manager, bundle => bundle["seat"] = 12);
            Assert.Null(HomeNavigation.PresentedViewController);
            Assert.Equal(12, home.Returned.Single()["seat"]);

            Open<SheetVM>();
            Service.CloseBottomSheet(Manager);
            Assert.Null(HomeNavigation.PresentedViewController);
            // A close without an inflater must not call ReturnArguments at all, not even with
            // null, so the count stays at one.
            Assert.Single(home.Returned);

            // What is on top is no sheet of this module, so it stays.
            var page = Page<NextVM>();
            HomeNavigation.PresentViewController(page, false, null);
            Service.CloseBottomSheet(Manager, bundle => bundle["seat"] = 13);
            // A page this module did not present must stay on screen and get no results.
            Assert.Same(page, HomeNavigation.PresentedViewController);
            Assert.Single(home.Returned);
        }

        [Fact]
        public void UnderATabBarThePageBeneathIsInTheSelectedTab()
        {
            // UIKit makes the root tab bar controller the sheet's presenter.
            var tabs = new UITabBarController();
            // Putting the tab bar at the window root makes it the presenter, so the service must
            // still find the home page through the selected tab.
            HomeNavigation.View.Window.RootViewController = tabs;
            tabs.SelectedViewController = HomeNavigation;

            Open<SheetVM>();
            Service.CloseBottomSheet(Manager, bundle => bundle["seat"] = 12);
            Assert.Equal(12, ((RecordingVM)ViewModel(Home)).Returned.Single()["seat"]);

            Open<SheetVM>();
            Service.CloseAndShowView<NextVM>(Manager, true);
            Assert.IsType<NextVM>(ViewModel(HomeNavigation.TopViewController));
        }

        [Fact]
        public void WrongManagerOrNoCurrentViewThrows()
        {
            var other = new OtherManager();
            var wrong = Assert.Throws<Exception>(() => Service.OpenNewBottomSheet<SheetVM>(other));
            Assert.Equal("Для показа BottomSheet необходимо использовать GlobalNavigationManager", wrong.Message);
            // Assert.Throws needs the exact type, so these three must throw Exception itself,
            // while CloseBottomSheet with the wrong manager throws InvalidOperationException.
            Assert.Throws<Exception>(() => Service.CloseAndShowView<SheetVM>(other, true));
            Assert.Throws<Exception>(() => Service.CloseAndShowNewBottomSheet<SheetVM>(other));
            Assert.Throws<InvalidOperationException>(() => Service.CloseBottomSheet(other));

            // A GlobalNavigationManager with no current view throws Exception with a different
            // fixed message.
            Manager.CurrentView = null;
            var empty = Assert.Throws<Exception>(() => Service.OpenNewBottomSheet<SheetVM>(Manager));
            Assert.Equal("В текущем навигационном стеке, отсутствует ViewController", empty.Message);
        }
    }
}
