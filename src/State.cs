/*
 * Declares four states; default(State) is Dismissed, the zero value.
 */
namespace SolmeTix.BottomSheet.iOS;

public enum State {
    Dismissed,
    Presenting,
    Presented,
    Dismissing
}
