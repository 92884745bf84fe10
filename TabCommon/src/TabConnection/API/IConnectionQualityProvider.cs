/*
 * Stores the last wait time and raises WaitTimeChanged with it on every set, even when unchanged;
 * getLastWaitTime returns the stored value.
 */
using System;

namespace TabConnection.API
{

	public class ConnectionQualityProvider : IConnectionQualityProvider
	{
		private long lastWaitTime;


		public event EventHandler<WaitTimeEventArgs> WaitTimeChanged;

		public void setLastWaitTime(long lastWaitTime)
		{
			this.lastWaitTime = lastWaitTime;
			WaitTimeChanged?.Invoke(this, new WaitTimeEventArgs { Time = this.lastWaitTime });
		}

		public long getLastWaitTime()
		{
			return lastWaitTime;
		}
	}
	public class WaitTimeEventArgs : EventArgs
	{
		public long Time;
	}
}
