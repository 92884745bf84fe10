/*
 * Listens for UDP datagrams on a given port and joins a fixed multicast group, then passes the
 * text of each datagram to a ReceiveBuffer that decides when a result is complete. The constructor
 * binds the socket and joins the group. Callers then poll Find, which does not wait for data and
 * returns null until a datagram from the accepted sender completes a result. Stop and Dispose both
 * close the same client.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TabCommon
{
	#region EventFinder
	// ======================================================================================================
	// EventFinder
	// ======================================================================================================
	class EventFinder : IDisposable
	{
		private UdpClient m_client;
		private ReceiveBuffer m_rcvbuff;
		/// <summary>
		/// When this is non-null, only datagrams whose sender address text equals it are processed.
		/// When it is null, every sender is accepted.
		/// </summary>
		private string? m_fixip;

		public EventFinder(int _port, string? _fixip)
		{
			m_fixip = _fixip;
			m_rcvbuff = new ReceiveBuffer();
			var localEP = new IPEndPoint(IPAddress.Any, _port);
			m_client = new UdpClient(localEP);

			IPAddress multicastaddress = new IPAddress(new byte[] { 224, 7, 0, 5 });
			StartMultiCastListening(multicastaddress);
		}
		public void Stop()
		{
			m_client.Close();
		}
		public void StartMultiCastListening(IPAddress _multicastIP)
		{
			// A failed join is only logged. Construction still succeeds, and the client still
			// receives on the bound port.
			try
			{
				m_client.JoinMulticastGroup(_multicastIP);
			}
			catch (ObjectDisposedException ex)
			{
				Log.Exception("ERROR: The underlying socket has been closed!\r\n" + ex.Message);
			}
			catch (SocketException ex)
			{
				Log.Exception("ERROR: An error occurred when accessing the socket!\r\n" + ex.Message);
			}
			catch (ArgumentException ex)
			{
				Log.Exception("ERROR: The IP address is not compatible with the AddressFamily value that defines the addressing scheme of the socket!\r\n" + ex.Message);
			}
		}
		public string? Find()
		{
			IPEndPoint RemoteEP = new IPEndPoint(IPAddress.Any, 1);
			// Checking Available first keeps Find from blocking: when no data is queued, it
			// returns null at once.
			if (m_client.Available > 0)
			{
				var data = m_client.Receive(ref RemoteEP);
				if (m_fixip == null || m_fixip == RemoteEP.Address.ToString())
				{

					var s = System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
					// m_rcvbuff persists across calls. A result is logged and returned only when
					// its Receive returns true; otherwise Find yields null even though a datagram
					// was consumed.
					if (m_rcvbuff.Receive(s, out string result))
					{
						Log.Broadcast(result);
						return result;
					}
				}
			}
			return null;
		}
		public void Dispose()
		{
			m_client.Close();
		}
	}
	#endregion
}
