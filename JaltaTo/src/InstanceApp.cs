using System;
using System.Threading;

namespace JaltaTo
{
    // Une seule instance à la fois : le premier qui crée le mutex de ce nom le garde
    public class InstanceApp : IDisposable
    {
        private Mutex mutex;
        private bool premiereInstance;

        public InstanceApp(String name)
        {
            mutex = new Mutex(true, name, out premiereInstance);
        }

        public bool Isrunning()
        {
            return !premiereInstance;
        }

        public void Dispose()
        {
            if (premiereInstance)
                mutex.ReleaseMutex();
            mutex.Close();
        }
    }
}
