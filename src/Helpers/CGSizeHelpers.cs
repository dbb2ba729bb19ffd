/*
 * Compares sizes, requiring width and height each to be within tolerance, and builds square sizes.
 */
using CoreGraphics;

namespace SolmeTix.BottomSheet.iOS.Helpers
{
    static class CGSizeHelpers
    {
        /// <summary>
        /// The receiver's own width and height are ignored; only side is used.
        /// </summary>
        public static CGSize Uniform(this CGSize size, nfloat side) => new (side, side);

        public static bool IsAlmostEqual(this CGSize size, CGSize toOther) =>
                size.Width.IsAlmostEqual(toOther.Width) && size.Height.IsAlmostEqual(toOther.Height);

        public static bool IsAlmostEqual(this CGSize size, CGSize toOther, nfloat error) =>
                size.Width.IsAlmostEqual(toOther.Width, error) && size.Height.IsAlmostEqual(toOther.Height, error);
    }
}
