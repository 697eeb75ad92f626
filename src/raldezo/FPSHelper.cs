using System;
using System.Diagnostics;

namespace IXSALIA.raldezo
{
    /// <summary>
    /// Counts Ticks() and gives the rate of the last whole second as text.
    /// </summary>
    public class FPSHelper
    {
        private Stopwatch watch = new Stopwatch();
        private int count;
        private double fps;

        public void Start()
        {
            lock (watch)
            {
                count = 0;
                fps = 0;
                watch.Restart();
            }
        }

        public void Stop()
        {
            lock (watch)
            {
                watch.Stop();
            }
        }

        public void Ticks()
        {
            lock (watch)
            {
                count++;
                long elapsed = watch.ElapsedMilliseconds;
                if (elapsed >= 1000)
                {
                    fps = count * 1000.0 / elapsed;
                    count = 0;
                    watch.Restart();
                }
            }
        }

        public override string ToString()
        {
            return fps.ToString("0.0");
        }
    }
}
