/*
 * Lets an app supply the sheet configuration; the navigation service falls back to defaults when
 * it returns null.
 */
namespace SolmeTix.BottomSheet.iOS
{
    public interface IBottomSheetStylizationService
    {
        BottomSheetConfiguration GetBottomSheetConfiguration();
    }
}
