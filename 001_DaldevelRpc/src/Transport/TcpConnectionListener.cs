/*
 * Accepts TCP clients on a local address and port and turns each into a TcpConnection, secured
 * with TLS when a certificate is given, before raising OnConnection.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.Rpc.Transport
{
	internal class TcpConnectionListener : BaseConnectionListener
	{
		readonly CancellationTokenSource shutdownToken;

		public TcpListener TcpListener { get; }

		public X509Certificate Certificate { get; }

		public TcpConnectionListener(IPAddress localAddress, int port)
		{
			TcpListener = new TcpListener(localAddress, port);
			shutdownToken = new CancellationTokenSource();
		}

		public TcpConnectionListener(IPAddress localAddress, int port, X509Certificate certificate)
			: this(localAddress, port)
		{
			Certificate = certificate;
		}

		public override void Start()
		{
			TcpListener.Start();
			Task.Run(AcceptClientsAsync, shutdownToken.Token);
		}

		public override void Stop()
		{
			shutdownToken.Cancel();
			TcpListener.Stop();
		}

		private async Task AcceptClientsAsync()
		{
			while (!shutdownToken.IsCancellationRequested)
			{
				// The token is checked only between accepts, so cancellation takes effect once the
				// pending accept returns or fails.
				var client = await TcpListener.AcceptTcpClientAsync();
				try
				{
					var conn = Certificate == null ? TcpConnection.Connect(client) : TcpConnection.ConnectSecure(client, Certificate);
					HandleConnection(conn);
				}
				catch (Exception)
				{
					// A failed setup, such as a TLS handshake error, closes that client while the
					// loop keeps accepting.
					client.Close();
				}
			}
		}
	}
}
