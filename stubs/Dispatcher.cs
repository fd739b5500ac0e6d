// Stand-in for WPF's Dispatcher: Mono's WindowsBase throws NotImplementedException from
// Dispatcher.BeginInvoke(Delegate, params object[]), which UpdateChecker calls. A console program
// has no UI thread, so this one runs the delegate at once on the calling thread.
namespace System.Windows.Threading
{
    internal class Dispatcher
    {
        private static readonly Dispatcher mCurrentDispatcher = new Dispatcher();

        public static Dispatcher CurrentDispatcher
        {
            get { return mCurrentDispatcher; }
        }

        public void BeginInvoke(Delegate method, params object[] args)
        {
            method.DynamicInvoke(args);
        }
    }
}
