using System;

namespace TabConnection
{
    public class TickCounter
    {
        private uint _startTick;
        private readonly uint _timeout;

        //Start the timer
        public TickCounter(uint timeout, bool autostart = false)
        {
            _timeout = timeout;
            if (autostart)
                Start();
        }

        // Start a new time interval
        public void Start()
        {
            _startTick = Tick();
        }

        // Reset the time interval
        public void Stop()
        {
            _startTick = 0;
        }

        // True if timeout was reached
        public bool Expired()
        {
            // Zero marks "not running". Unsigned subtraction stays correct across the TickCount
            // wrap, e.g. start 4294967000, now 200 gives 496.
            return _startTick != 0 && unchecked(Tick() - _startTick) >= _timeout;
        }

        // Start only if not yet running
        public void Continue()
        {
            // Keeps an existing start tick, so repeated calls never push the deadline back.
            if (_startTick == 0)
                Start();
        }

        // Simple, quick time function (time since system start, wraps from 49 days to 0)
        private uint Tick()
        {
            // The cast keeps the bit pattern, so negative TickCount values become large unsigned
            // ticks.
            return (uint)Environment.TickCount; // quick and simple
        }
    }
}
