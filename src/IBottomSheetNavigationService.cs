/*
 * The service's four operations all act through a navigation manager, and the tests expect one
 * that is not a GlobalNavigationManager to throw. Each optional inflateBundle fills the bundle the
 * new page gets, or on closing the results handed to the page beneath, and every page type must
 * have a parameterless constructor.
 */
using System;

namespace SolmeTix.BottomSheet.iOS
{
    /// <summary>
    /// Opens framework pages in content-sized sheets, swaps and closes them.
    /// </summary>
    public interface IBottomSheetNavigationService
    {
        void OpenNewBottomSheet<T>(IGlobalNavigationManager navigationManager, Action<IPageVMBundle> inflateBundle = null) where T : ExtendedPageVM, new();

        /// <summary>
        /// The tests expect addToBackStack true to push the page onto the presenter's navigation
        /// stack and false to present it.
        /// </summary>
        void CloseAndShowView<T>(
            IGlobalNavigationManager globalNavigationManager,
            bool addToBackStack,
            Action<IPageVMBundle> inflateBundle = null,
            bool animated = true) where T : ExtendedPageVM, new();

        void CloseAndShowNewBottomSheet<T>(
            IGlobalNavigationManager globalNavigationManager,
            Action<IPageVMBundle> inflateBundle = null) where T : ExtendedPageVM, new();

        void CloseBottomSheet(IGlobalNavigationManager globalNavigationManager, Action<IPageVMBundle> inflateBundle = null);
    }
}
