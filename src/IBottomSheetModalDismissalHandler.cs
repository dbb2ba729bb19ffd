/*
 * Defines what the presentation controller consults: CanBeDismissed gates tap dismissal and
 * finishing an interactive dismissal, and PerformDismissal carries the dismissal out.
 */
namespace SolmeTix.BottomSheet.iOS
{
    public interface IBottomSheetModalDismissalHandler
    {
        bool CanBeDismissed { get; }
        void PerformDismissal(bool animated);
    }
}
