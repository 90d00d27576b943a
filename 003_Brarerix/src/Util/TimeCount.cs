using System;
using System.Threading;

namespace Brarerix.Util
{
    /// <summary>
    /// Measures elapsed wall-clock time since Inicializar, in milliseconds.
    /// </summary>
    public class TimeCount
    {
        private long timerTick;

        public void Inicializar()
        {
            timerTick = DateTime.Now.Ticks;
        }

        public bool VerificarTimeOut(int milisegundos)
        {
            Thread.Sleep(1);
            long ticksAtual = DateTime.Now.Ticks;
            // A DateTime tick is 100 ns, so dividing by TicksPerMillisecond (10000) gives ms:
            // 50,000,000 ticks is 5000 ms.
            return ((ticksAtual - timerTick) / TimeSpan.TicksPerMillisecond) >= milisegundos;
        }
    }
}
