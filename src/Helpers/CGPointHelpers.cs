/*
 * Compares points, holding only when both coordinates are within tolerance, using the nfloat
 * helper's default when none is given.
 */
using CoreGraphics;

namespace SolmeTix.BottomSheet.iOS.Helpers
{
    static class CGPointHelpers
    {
        public static bool IsAlmostEqual(this CGPoint self, CGPoint other) =>
                self.X.IsAlmostEqual(other.X) && self.Y.IsAlmostEqual(other.Y);

        public static bool IsAlmostEqual(this CGPoint self, CGPoint other, nfloat error) =>
                self.X.IsAlmostEqual(other.X, error) && self.Y.IsAlmostEqual(other.Y, error);
    }
}
