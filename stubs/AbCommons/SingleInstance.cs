// Stand-in for the maker's AbCommons.SingleInstance: one running instance per name; a second
// start signals the first, which then executes the command it registered.
using System.Threading;
using System.Windows.Input;

namespace AbCommons
{
    public static class SingleInstance
    {
        private static Mutex _mutex;
        private static EventWaitHandle _signal;

        /// <returns>true for the first instance; false when another instance holds the name.</returns>
        public static bool Register(string name, ICommand commandOnSecondStart, bool signalFirstInstance)
        {
            _mutex = new Mutex(true, name, out bool createdNew);
            if (!createdNew)
            {
                if (signalFirstInstance && EventWaitHandle.TryOpenExisting(name + ".Signal", out var signal))
                    signal.Set();
                return false;
            }

            _signal = new EventWaitHandle(false, EventResetMode.AutoReset, name + ".Signal");
            new Thread(() =>
            {
                while (_signal.WaitOne())
                    commandOnSecondStart?.Execute(null);
            }) { IsBackground = true, Name = "SingleInstance" }.Start();
            return true;
        }
    }
}
