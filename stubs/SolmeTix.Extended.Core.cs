// Stand-in for the SolmeTix.Extended framework's core, which is served nowhere: a small working replacement
// with only the members that the built files, the example and the tests call.
using System;
using System.Collections.Generic;

namespace SolmeTix.Extended.Core
{
    public abstract class Module
    {
        public abstract void RegisterServices(ICompositionBatch batch);
    }

    public interface ICompositionBatch
    {
        void Register<T>(Func<T> factory);
    }

    /// <summary>
    /// The app's composition: what a module registers, Service&lt;T&gt; hands out; a null factory clears
    /// the entry.
    /// </summary>
    public class CompositionBatch : ICompositionBatch
    {
        public void Register<T>(Func<T> factory)
        {
            Service<T>.Factory = factory;
        }
    }

    public static class Service<T>
    {
        internal static Func<T> Factory { get; set; }

        public static bool HasEntry() => Factory != null;

        public static T GetInstance() =>
            Factory != null ? Factory() : throw new InvalidOperationException($"{typeof(T).Name} is not registered.");
    }

    public interface IPageVMBundle : IDictionary<string, object>
    {
    }

    public static class BundleHelper
    {
        /// <summary>
        /// No inflater, no bundle; else a bundle that the inflater filled.
        /// </summary>
        public static IPageVMBundle CreateBundle(Action<IPageVMBundle> inflateBundle)
        {
            if (inflateBundle == null)
            {
                return null;
            }

            var bundle = new PageVMBundle();
            inflateBundle(bundle);
            return bundle;
        }

        private sealed class PageVMBundle : Dictionary<string, object>, IPageVMBundle
        {
        }
    }

    public abstract class ExtendedPageVM
    {
        /// <summary>
        /// The bundle that the page was opened with.
        /// </summary>
        public IPageVMBundle Bundle { get; internal set; }

        /// <summary>
        /// Results handed back by a page that closes over this one.
        /// </summary>
        public virtual void ReturnArguments(IPageVMBundle bundle)
        {
        }
    }

    public interface IGlobalNavigationManager
    {
    }

    public static class Log
    {
        public static void Message(string message)
        {
            Console.WriteLine($"[log] {message}");
        }
    }
}
