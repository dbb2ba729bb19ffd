using CoreGraphics;

namespace SolmeTix.BottomSheet.iOS.Helpers
{
    static class CGRectHelpers
    {
        public static CGPoint GetCenter(this CGRect rect) => new (rect.GetMidX(), rect.GetMidY());

        /// <summary>
        /// CGRect is a value type, so the caller's rect is taken by reference and moved.
        /// </summary>
        public static void SetCenter(this ref CGRect rect, CGPoint newValue) => 
                rect.Location = new CGPoint(newValue.X - rect.Width * 0.5, newValue.Y - rect.Height * 0.5);

        /// <summary>
        /// Size and origin both compared with the default delta.
        /// </summary>
        public static bool IsAlmostEqual(this CGRect rect, CGRect toOther) =>
                rect.Size.IsAlmostEqual(toOther.Size) && rect.Location.IsAlmostEqual(toOther.Location);

        public static bool IsAlmostEqual(this CGRect rect, CGRect toOther, nfloat error) =>
                rect.Size.IsAlmostEqual(toOther.Size, error) && rect.Location.IsAlmostEqual(toOther.Location, error);
    }
}
