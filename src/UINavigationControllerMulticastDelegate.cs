/*
 * Gives an object a multicast delegate kept as an associated object. It looks up a stored one
 * under a fixed key and returns it if found; otherwise it creates one over the object's delegate
 * getter and setter selectors, stores it and returns it. It is used on navigation controllers and
 * scroll views alike.
 */
using Foundation;
using SolmeTix.Extended.iOS;

namespace SolmeTix.BottomSheet.iOS
{
    static class UINavigationControllerMulticastDelegate
    {
        public static MulticastDelegate.MulticastDelegate MulticastingDelegate(this NSObject self)
        {
            var associatedDelegateHandle = new NSString("deleg");
            
            if (self.GetAssociatedObject<NSObject>(associatedDelegateHandle) is MulticastDelegate.MulticastDelegate multicastDelegate)
            {
                return multicastDelegate;
            }
            
            var result = new MulticastDelegate.MulticastDelegate(self, new ObjCRuntime.Selector("delegate"), new ObjCRuntime.Selector("setDelegate:"));
            self.SetAssociatedObject(associatedDelegateHandle, result);

            return result;
        }
    }
}
