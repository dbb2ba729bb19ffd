/*
 * Tests of the sheet controller itself: heights that follow the top page and are capped by the
 * window, a header that moves to whichever page is on top, width and cancelability set from
 * options, and unbinding of pages that leave the stack or go with a swiped-away sheet. Each test
 * opens its sheet through Host, so none of them depends on another.
 */
using CoreGraphics;
using UIKit;
using Xunit;

namespace SolmeTix.BottomSheet.iOS.Tests
{
    /// <summary>
    /// Heights are the top page's preferred height plus the 44 pt navigation bar, within 844 - 47 = 797 pt.
    /// </summary>
    public class SheetTests : Host
    {
        [Fact]
        public void HeightFollowsTheTopPage()
        {
            var sheet = Open<SheetVM>();
            var root = sheet.TopViewController;
            root.PreferredContentSize = new CGSize(0, 300);
            // Traced: 300 + 44 = 344; pushing a 200 page gives 244; changing the root, which is no
            // longer on top, leaves 244; popping shows the root's new 500, so 544.
            Assert.Equal(344, Height(sheet));

            var next = Page<NextVM>();
            next.PreferredContentSize = new CGSize(0, 200);
            sheet.PushViewController(next, true);
            Assert.Equal(244, Height(sheet));

            root.PreferredContentSize = new CGSize(0, 500);
            Assert.Equal(244, Height(sheet));

            sheet.PopViewController(true);
            Assert.Equal(544, Height(sheet));
        }

        [Fact]
        public void HeightStopsAtTheLargestTheWindowAllows()
        {
            var sheet = Open<SheetVM>();
            sheet.TopViewController.PreferredContentSize = new CGSize(0, 5000);

            // 5000 + 44 = 5044 is over the 797 limit, so the height stops at 797.
            Assert.Equal(797, Height(sheet));
        }

        [Fact]
        public void HeaderSitsOnTheTopPageAndLeavesItsInsets()
        {
            var header = new UIView(new CGRect(0, 0, 0, 60));
            Style(new BottomSheetConfiguration(header));
            var sheet = Open<SheetVM>();
            var root = sheet.TopViewController;
            Assert.Same(root.View, header.Superview);
            Assert.Equal(60, (double)root.AdditionalSafeAreaInsets.Top);
            // The root has no preferred height, so the height is 0 + 44 bar + 60 header = 104.
            Assert.Equal(104, Height(sheet));

            var next = Page<NextVM>();
            sheet.PushViewController(next, false);
            Assert.Same(next.View, header.Superview);
            // After the push, the header spans the 390 pt window width on the new page, and the
            // root's inset goes back to 0.
            Assert.Equal(390, (double)header.Frame.Width);
            Assert.Equal(60, (double)next.AdditionalSafeAreaInsets.Top);
            Assert.Equal(0, (double)root.AdditionalSafeAreaInsets.Top);

            Service.CloseBottomSheet(Manager);
            // Closing the sheet removes the header from its view and clears the last page's inset.
            Assert.Null(header.Superview);
            Assert.Equal(0, (double)next.AdditionalSafeAreaInsets.Top);
        }

        [Fact]
        public void OptionsSetWidthAndCancelability()
        {
            Style(new BottomSheetConfiguration { Options = { PreferredWidth = 320 } });
            var form = Open<SheetVM>();
            // A preferred width should give a form sheet that is exactly that wide and can still
            // be dismissed.
            Assert.Equal(UIModalPresentationStyle.FormSheet, form.ModalPresentationStyle);
            Assert.Equal(320, (double)form.View.Frame.Width);
            Assert.True(form.SheetPresentationController.Delegate.ShouldDismiss(form.SheetPresentationController));
            Service.CloseBottomSheet(Manager);

            Style(new BottomSheetConfiguration { Options = { IsCancelable = false } });
            var locked = Open<SheetVM>();
            var presentation = locked.SheetPresentationController;
            // With no preferred width the sheet is a page sheet as wide as the window; being
            // non-cancelable makes it modal and refuses dismissal, so a swipe leaves it presented.
            Assert.Equal(UIModalPresentationStyle.PageSheet, locked.ModalPresentationStyle);
            Assert.Equal(390, (double)locked.View.Frame.Width);
            Assert.True(locked.ModalInPresentation);
            Assert.False(presentation.Delegate.ShouldDismiss(presentation));
            presentation.SwipeDown();
            Assert.Same(locked, HomeNavigation.PresentedViewController);
        }

        [Fact]
        public void RemovedPagesAndASwipedAwaySheetAreUnbound()
        {
            var sheet = Open<SheetVM>();
            var root = sheet.TopViewController;
            var popped = Page<NextVM>();
            sheet.PushViewController(popped, true);
            sheet.PopViewController(true);
            // A popped page is expected to be unbound at once, and PopToRootViewController must
            // unbind every page it removes.
            Assert.Null(ViewModel(popped));

            var first = Page<NextVM>();
            var second = Page<NextVM>();
            sheet.PushViewController(first, false);
            sheet.PushViewController(second, false);
            sheet.PopToRootViewController(true);
            Assert.Null(ViewModel(first));
            Assert.Null(ViewModel(second));

            var last = Page<NextVM>();
            sheet.PushViewController(last, false);
            sheet.SheetPresentationController.SwipeDown();
            Assert.Null(HomeNavigation.PresentedViewController);
            // Swiping a cancelable sheet away should dismiss it and unbind all its pages, the root
            // included.
            Assert.Null(ViewModel(root));
            Assert.Null(ViewModel(last));
        }

        [Fact]
        public void NewStackKeepsThePagesItHolds()
        {
            var sheet = Open<SheetVM>();
            var root = sheet.TopViewController;
            var kept = Page<NextVM>();
            kept.PreferredContentSize = new CGSize(0, 200);
            sheet.PushViewController(kept, false);

            sheet.SetViewControllers(new[] { kept }, true);

            Assert.Null(ViewModel(root));
            Assert.NotNull(ViewModel(kept));
            // The root, dropped from the stack, is unbound, and the kept page stays bound and sets
            // the height: 200 + 44 = 244.
            Assert.Equal(244, Height(sheet));
        }
    }
}
