namespace SolmeTix.BottomSheet.iOS
{
    /// <summary>
    /// A preferred width makes a form sheet that follows it; null means none. A sheet is cancelable
    /// unless set otherwise.
    /// </summary>
    public class BottomSheetOptions
    {
        public double? PreferredWidth { get; set; }
        public bool IsCancelable { get; set; } = true;
    }
}
