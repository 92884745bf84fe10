/*
 * Declares the display operating modes and a contract for storing the last wait time and
 * announcing changes to it.
 */
using System;
using TabCommon;

namespace TabConnection.API
{
    public enum DisplayOperatingMode
    {
        Standard,
        PureFda
    }

    public interface IConnectionQualityProvider
    {
        long getLastWaitTime();
        void setLastWaitTime(long lastWaitTime);

        event EventHandler<WaitTimeEventArgs> WaitTimeChanged;
    }
}
