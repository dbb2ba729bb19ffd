using System;

namespace SolmeTix.BottomSheet.iOS
{
    static class BottomSheetSizing
    {
        /// <summary>
        /// Content plus chrome, never past the largest height the host allows.
        /// </summary>
        public static double ResolveHeight(double contentHeight, double chromeHeight, double maximumHeight) =>
                Math.Min(contentHeight + chromeHeight, maximumHeight);
    }
}
