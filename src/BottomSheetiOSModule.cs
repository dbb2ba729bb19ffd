/*
 * Registers BottomSheetNavigationService as the IBottomSheetNavigationService implementation
 * through a factory that constructs it.
 */
namespace SolmeTix.BottomSheet.iOS
{
    public class BottomSheetiOSModule : Module
    {
        public override void RegisterServices(ICompositionBatch batch)
        {
            batch.Register<IBottomSheetNavigationService>(() => new BottomSheetNavigationService());
        }
    }
}
