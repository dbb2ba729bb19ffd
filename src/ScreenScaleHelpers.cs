using System;
using UIKit;

namespace SolmeTix.BottomSheet.iOS
{
    static class ScreenScaleHelpers
    {
        // Calculates the pixel size for current screen density
        public static nfloat GetPixelSize()
        {
            var scale = UIScreen.MainScreen.Scale;
            return 1.0f / scale;
        }
        
        // Rounds the value up to a whole pixel for current screen density
        public static nfloat PixelCeiled(this nfloat self)
        {
            var scale = UIScreen.MainScreen.Scale;
            
            return (nfloat)(Math.Ceiling(self * scale) / scale);
        }
        
        // Rounds the point up to whole pixels for current screen density
        public static CoreGraphics.CGPoint PixelCeiled(this CoreGraphics.CGPoint self) =>
                new(PixelCeiled(self.X), PixelCeiled(self.Y));
        
        // Rounds the size up to whole pixels for current screen density
        public static CoreGraphics.CGSize PixelCeiled(this CoreGraphics.CGSize self) =>
                new(PixelCeiled(self.Width), PixelCeiled(self.Height));
        
        
        
        public static nfloat MainScreenPixelSize() => 1 / UIScreen.MainScreen.Scale;
    }
}
