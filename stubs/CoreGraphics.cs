// Stand-in for iOS CoreGraphics: the geometry values that the built files use, nothing else.
namespace CoreGraphics
{
    public struct CGPoint
    {
        public nfloat X { get; set; }
        public nfloat Y { get; set; }

        public CGPoint(double x, double y)
        {
            X = (nfloat)x;
            Y = (nfloat)y;
        }
    }

    public struct CGSize
    {
        public nfloat Width { get; set; }
        public nfloat Height { get; set; }

        public CGSize(double width, double height)
        {
            Width = (nfloat)width;
            Height = (nfloat)height;
        }
    }

    public struct CGRect
    {
        public CGPoint Location { get; set; }
        public CGSize Size { get; set; }

        public CGRect(double x, double y, double width, double height)
        {
            Location = new CGPoint(x, y);
            Size = new CGSize(width, height);
        }

        /// <summary>
        /// These are read-only here, while in Xamarin's CGRect X, Y, Width and Height can also be
        /// set.
        /// </summary>
        public nfloat X => Location.X;
        public nfloat Y => Location.Y;
        public nfloat Width => Size.Width;
        public nfloat Height => Size.Height;

        public nfloat GetMidX() => X + Width / 2;
        public nfloat GetMidY() => Y + Height / 2;
    }
}
