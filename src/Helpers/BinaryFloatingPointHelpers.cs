/*
 * Compares nfloat values within a tolerance. The less-than test treats a difference exactly equal
 * to the tolerance as unequal, while 1.0 against 1.000005 is equal under the default 0.00001.
 */
using System;

namespace SolmeTix.BottomSheet.iOS.Helpers
{
    public static class BinaryFloatingPointHelpers
    {
        const double DEFAULT_DELTA = 0.00001;

        public static bool IsAlmostEqual(this nfloat self, nfloat other) =>
                Math.Abs(self - other) < DEFAULT_DELTA;

        public static bool IsAlmostEqual(this nfloat self, nfloat other, double accuracy) =>
                Math.Abs(self - other) < accuracy;
    }
}
