/*
 * Scroll-view queries that decide when a scroll drag should move the sheet instead of the content.
 */
using UIKit;

namespace SolmeTix.BottomSheet.iOS
{
    static class ScrollViewHelpers
    {
        /// <summary>
        /// Velocity is read in window coordinates; zero velocity counts as not scrolling up, so
        /// ScrollsDown is true at rest.
        /// </summary>
        public static bool ScrollsUp(this UIScrollView self) => self.PanGestureRecognizer.VelocityInView(null).Y < 0;

        public static bool ScrollsDown(this UIScrollView self) => self.ScrollsUp() is false;
        
        /// <summary>
        /// True when content is at or pulled beyond its top inset: with a 20-point top inset,
        /// offsets of -20 or less.
        /// </summary>
        public static bool IsContentOriginInBounds(this UIScrollView self) => self.ContentOffset.Y <= -self.AdjustedContentInset.Top;
    }
}
