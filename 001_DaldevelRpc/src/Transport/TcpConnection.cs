/*
 * Carries BaseConnection messages over a TCP socket, optionally wrapped in TLS. The static Connect
 * and ConnectSecure methods build the connection from an accepted client or by dialing a host. For
 * TLS they replace the stream with an authenticated SslStream before any reads. StartConnection
 * launches a receive loop that reassembles length-prefixed packets in one buffer and hands each to
 * HandleDataReceived; any read error or end of stream ends the connection through
 * HandleConnectionLost.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.Rpc.Transport
{
	internal class TcpConnection : BaseConnection
	{
		private TcpClient tcpClient;
		private Stream stream;
		CancellationTokenSource cancellationTokenSource;

		private readonly object writeLock = new object();
		private readonly object readLock = new object();

		public IPEndPoint RemoteEndPoint => tcpClient?.Client?.RemoteEndPoint as IPEndPoint ?? new IPEndPoint(0, 0);

		public override bool Connected => tcpClient != null && tcpClient.Connected;

		private TcpConnection(TcpClient tcpClient)
		{
			this.tcpClient = tcpClient;
			SetupTcpClient();
		}

		private TcpConnection(string host, int port)
		{
			tcpClient = new TcpClient();
			// Blocks until the TCP connect finishes; a failed connect surfaces as an
			// AggregateException from Wait.
			tcpClient.ConnectAsync(host, port).Wait();
			SetupTcpClient();
		}

		private void SetupTcpClient()
		{
			cancellationTokenSource = new CancellationTokenSource();

			// Disables Nagle's algorithm so small messages go out at once instead of being
			// batched.
			tcpClient.NoDelay = true;
			stream = tcpClient.GetStream();
		}

		protected override void Send(byte[] data, int offset, int length)
		{
			if (Connected)
			{
				// Serializes writers so packets from different threads never interleave on the
				// stream; data sent while disconnected is dropped.
				lock (writeLock)
				{
					stream.Write(data, offset, length);
					stream.Flush();
				}
			}
		}

		protected override void StartConnection()
		{
			Task.Run(ReceiveTaskAsync, cancellationTokenSource.Token);
		}

		protected override void StopConnection()
		{
			cancellationTokenSource?.Cancel();

			try
			{
				tcpClient.Close();
			}
			catch { }
			finally
			{
				cancellationTokenSource = null;
				tcpClient = null;
			}
		}

		private async Task ReceiveTaskAsync()
		{
			// The 32767-byte buffer bounds packet size; the check below rejects any larger header.
			byte[] buffer = new byte[short.MaxValue];
			var offset = 0;

			while (Connected && !cancellationTokenSource.IsCancellationRequested)
			{
				try
				{
					while (offset < 4)
					{
						int read = await stream.ReadAsync(buffer, offset, 4 - offset);
						offset += read;

						if (read == 0)
							throw new SocketException((int)SocketError.MessageSize);
					}

					uint packetSize = BitConverter.ToUInt32(buffer, 0);

					// For example, a header of 100 leads to reading 96 more bytes into offsets 4
					// to 99, while a header below 4 or above 32767 ends the connection.
					if (packetSize < 4 || packetSize > (uint)buffer.Length)
						throw new SocketException((int)SocketError.MessageSize);

					while (offset < packetSize)
					{
						int read = await stream.ReadAsync(buffer, offset, (int)packetSize - offset);
						offset += read;

						if (read == 0)
							throw new SocketException((int)SocketError.MessageSize);
					}

					// The whole buffer is passed, and offset is reset so the next packet starts at
					// index 0.
					HandleDataReceived(buffer);

					offset = 0;
				}
				catch (Exception ex)
				{
					HandleConnectionLost(ex);
					return;
				}
			}

			HandleConnectionLost();
		}

		public override string ToString()
		{
			return RemoteEndPoint.ToString();
		}

		private void SslAuthenticate(string secureHostname)
		{
			SslStream sslStream = new SslStream(stream, false, ValidateServerCertificate);
			Task.Run(() => sslStream.AuthenticateAsClientAsync(secureHostname)).Wait();
			stream = sslStream;
		}

		private static bool ValidateServerCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
		{
			// Accepts the server certificate only when the platform reports no chain or name
			// errors against secureHostname.
			return errors == SslPolicyErrors.None;
		}

		private void SslAuthenticate(X509Certificate certificate)
		{
			SslStream sslStream = new SslStream(stream);
			// On the server side only TLS 1.2 is allowed, no client certificate is requested and
			// revocation is not checked.
			Task.Run(() => sslStream.AuthenticateAsServerAsync(certificate, false, SslProtocols.Tls12, false)).Wait();
			stream = sslStream;
		}

		public static TcpConnection Connect(TcpClient client)
		{
			return new TcpConnection(client);
		}

		public static TcpConnection Connect(string host, int port)
		{
			return new TcpConnection(host, port);
		}

		public static TcpConnection ConnectSecure(TcpClient client, X509Certificate certificate)
		{
			TcpConnection conn = new TcpConnection(client);
			conn.SslAuthenticate(certificate);
			return conn;
		}

		public static TcpConnection ConnectSecure(string secureHostname, string hostname, int port)
		{
			TcpConnection conn = new TcpConnection(hostname, port);
			conn.SslAuthenticate(secureHostname);
			return conn;
		}
	}
}
