/*
 * Frames RPC messages over an abstract byte transport and pairs incoming replies with the callers
 * waiting for them. Subclasses supply Send, StartConnection and StopConnection, and pass each
 * received packet to HandleDataReceived, which deserializes it and routes it through
 * HandleMessage. A caller registers a MessageInterceptor before sending, keyed by call ID, by
 * interface name or in the single handshake slot, and then blocks on Wait. A matching reply
 * completes that interceptor, and any message no interceptor takes is raised through OnMessage.
 * Stopping completes every pending interceptor with null, so waiters wake with no result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Daldevel.Rpc.Enums;
using Daldevel.Rpc.Messages;
using Daldevel.Rpc.Serialization;
using Daldevel.Rpc.Utils;

namespace Daldevel.Rpc.Transport
{
	internal abstract class BaseConnection
	{
		public abstract bool Connected { get; }

		protected abstract void Send(byte[] data, int offset, int length);
		protected abstract void StartConnection();
		protected abstract void StopConnection();

		private readonly object interceptorLock = new object();
		private readonly Dictionary<ushort, MessageInterceptor<ResultMessage>> resultInterceptors = new Dictionary<ushort, MessageInterceptor<ResultMessage>>();
		private readonly Dictionary<string, MessageInterceptor<RegisterMessage>> registerInterceptors = new Dictionary<string, MessageInterceptor<RegisterMessage>>();

		private MessageInterceptor<HandshakeMessage> handshakeInterceptor = null;

		public event MessageEventHandler OnMessage;
		public event ConnectionEventHandler OnDisconnection;

		public bool DoClientHandshake()
		{
			// The interceptor is registered before sending, so a reply that arrives quickly still
			// finds it.
			MessageInterceptor<HandshakeMessage> interceptor = InterceptHandshakeMessage();

			HandshakeMessage message = new HandshakeMessage
			{
				VersionMajor = 1,
				RoleFlags = Enums.RoleFlags.Callee | Enums.RoleFlags.Caller,
			};

			Send(message);

			// A connection lost before the answer ends the wait with no message.
			if (!interceptor.Wait() || interceptor.Result == null)
			{
				Logger.Error("Handshake failed");
				return false;
			}

			return true;
		}

		public bool DoServerHandshake()
		{
			MessageInterceptor<HandshakeMessage> interceptor = InterceptHandshakeMessage();

			// Reading starts once the handshake is awaited, so a quick one is not taken for an unexpected message.
			Start();

			// A connection lost before the client's handshake ends the wait with no message.
			if (!interceptor.Wait() || interceptor.Result == null)
			{
				Logger.Error("Handshake failed");
				return false;
			}

			HandshakeMessage message = new HandshakeMessage
			{
				VersionMajor = 1,
				RoleFlags = Enums.RoleFlags.Callee | Enums.RoleFlags.Caller,
			};

			// Marks this handshake as the answer to the client's.
			message.Flags |= Enums.HeaderFlags.Response;

			Send(message);

			return true;
		}

		public void HandleConnectionLost(Exception ex = null)
		{
			try
			{
				// Exceptions from stopping are discarded, so HandleDisconnection and
				// OnDisconnection still run.
				Stop();
			}
			catch { }
			finally
			{
				HandleDisconnection();
			}
		}

		protected void HandleDataReceived(byte[] data)
		{
			using (MemoryStream memoryStream = new MemoryStream(data))
			{
				ISerializable message = ReadMessage(new CustomBinaryReader(memoryStream));
				// A packet that deserializes to nothing, or to a non-Message, reaches
				// HandleMessage as null and is passed on to OnMessage subscribers.
				HandleMessage(message as Message);
			}
		}

		protected void HandleDisconnection()
		{
			Stop();
			OnDisconnection?.Invoke(this);
		}

		/// <summary>
		/// Returns null when the connection is down, so callers must check. Dictionary.Add throws
		/// if an interceptor for the same call ID is still pending.
		/// </summary>
		public MessageInterceptor<ResultMessage> InterceptResultMessage(ushort callID)
		{
			if (!Connected)
				return null;

			lock (interceptorLock)
			{
				MessageInterceptor<ResultMessage> interceptor = new MessageInterceptor<ResultMessage>();

				resultInterceptors.Add(callID, interceptor);

				return interceptor;
			}
		}

		public MessageInterceptor<RegisterMessage> InterceptRegisterMessage(string interfaceName)
		{
			if (!Connected)
				return null;

			lock (interceptorLock)
			{
				MessageInterceptor<RegisterMessage> interceptor = new MessageInterceptor<RegisterMessage>();

				// Keyed by interface name, which HandleMessage matches against the first interface
				// in a RegisterMessage.
				registerInterceptors.Add(interfaceName, interceptor);

				return interceptor;
			}
		}

		public MessageInterceptor<HandshakeMessage> InterceptHandshakeMessage()
		{
			if (!Connected)
				return null;

			lock (interceptorLock)
			{
				// There is only one handshake slot, so a second call replaces the first
				// interceptor, and the first is never completed.
				handshakeInterceptor = new MessageInterceptor<HandshakeMessage>();
				return handshakeInterceptor;
			}
		}

		public void Start()
		{
			StartConnection();
		}

		public void Stop()
		{
			StopConnection();

			ResetInterceptors();
		}

		public void Send(Message message)
		{
			if (message == null)
				return;

			Logger.Trace($"Sending {message}");

			byte[] data;

			using (MemoryStream memoryStream = new MemoryStream())
			{
				CustomBinaryWriter writer = new CustomBinaryWriter(memoryStream);
				message.Serialize(writer);
				writer.EndAllLengthPrefixes();

				data = memoryStream.ToArray();
			}

			// The serialized message starts with a four-byte size field, which is overwritten with
			// the total packet length in the machine's byte order. For a 24-byte packet, bytes 0
			// to 3 hold 24.
			byte[] packetSize = BitConverter.GetBytes((uint)data.Length);

			for (int i = 0; i < 4; i++)
				data[i] = packetSize[i];

			Send(data, 0, data.Length);
		}

		private void HandleMessage(Message message)
		{
			Logger.Trace($"Received {message}");

			bool handled = false;

			lock (interceptorLock)
			{
				switch (message)
				{
					case ResultMessage result:
						if (resultInterceptors.TryGetValue(result.CallID, out MessageInterceptor<ResultMessage> interceptor))
						{
							// Removing the entry before completing it means the interceptor is
							// completed only once, because ResetInterceptors no longer sees it.
							resultInterceptors.Remove(result.CallID);
							interceptor.SetResult(result);
							handled = true;
						}
						else
						{
							Logger.Error($"Received a result for a call with no interceptor (callID = {result.CallID})");
						}

						break;

					case RegisterMessage registerMessage:
						if (registerInterceptors.TryGetValue(registerMessage.Interfaces[0].Name, out MessageInterceptor<RegisterMessage> registerInterceptor))
						{
							registerInterceptors.Remove(registerMessage.Interfaces[0].Name);
							registerInterceptor.SetResult(registerMessage);
							handled = true;
						}

						break;

					case HandshakeMessage handshakeMessage:
						if (handshakeInterceptor != null)
						{
							handshakeInterceptor.SetResult(handshakeMessage);
							handshakeInterceptor = null;
							handled = true;
						}

						break;
				}
			}

			// OnMessage is raised outside the lock, so handlers can register new interceptors
			// without blocking other threads.
			if (!handled)
				OnMessage?.Invoke(this, message);
		}

		private void ResetInterceptors()
		{
			lock (interceptorLock)
			{
				foreach (MessageInterceptor<ResultMessage> i in resultInterceptors.Values)
					i.SetResult(null);

				foreach (MessageInterceptor<RegisterMessage> i in registerInterceptors.Values)
					i.SetResult(null);

				// Completing with null lets a blocked handshake Wait return true with a null
				// Result, which the handshake methods treat as failure.
				handshakeInterceptor?.SetResult(null);

				resultInterceptors.Clear();
				registerInterceptors.Clear();

				handshakeInterceptor = null;
			}
		}

		private static ISerializable ReadMessage(CustomBinaryReader reader)
		{
			long start = reader.BaseStream.Position;
			// The header is peeked: size, type, version and call ID. The stream is then rewound so
			// Deserialize reads the whole message, header included.
			uint packetSize = reader.ReadUInt32();
			byte messageType = reader.ReadByte();
			byte version = reader.ReadByte();
			ushort callID = reader.ReadUInt16();
			reader.BaseStream.Seek(start, SeekOrigin.Begin);

			ISerializable message = ((Enums.MessageType)messageType).CreateInstance();

			if (message == null)
			{
				// An unknown type is skipped by its declared size, counted from the packet start
				// that the stream was rewound to.
				reader.BaseStream.Seek(packetSize, SeekOrigin.Current);
				return null;
			}

			message.Deserialize(reader);

			return message;
		}

		public class MessageInterceptor<T> where T : Message
		{
			/// <summary>
			/// The source can be completed once. Result blocks until it has been.
			/// </summary>
			private readonly TaskCompletionSource<T> tcs = new TaskCompletionSource<T>();

			public T Result => tcs.Task.Result;

			/// <summary>
			/// The default timeout is 1,000,000 ms, about 16.7 minutes. The method returns false
			/// only if that time passes with no result.
			/// </summary>
			public bool Wait(int timeout = 1000000)
			{
				return tcs.Task.Wait(timeout);
			}

			public async Task<bool> WaitAsync(int timeout = 1000000)
			{
				// Runs the blocking wait on a thread-pool thread, so the awaiting caller is not
				// blocked.
				return await Task.Run(() => tcs.Task.Wait(timeout));
			}

			internal void SetResult(T result)
			{
				tcs.SetResult(result);
			}
		}

		public delegate void ConnectionEventHandler(BaseConnection connection);
		public delegate void MessageEventHandler(BaseConnection connection, Message message);
	}
}
