/*
 * Wraps a string so it is written as a one-byte length, the UTF-8 bytes and a zero terminator.
 */
using System;
using System.Text;
using Daldevel.Rpc.Serialization;

namespace Daldevel.Rpc.Structures
{
	class RpcName : ISerializable
	{
		const int maxNameLength = 127;

		private string value;

		public static explicit operator RpcName(string name)
		{
			return new RpcName { value = name };
		}

		public static implicit operator string(RpcName name)
		{
			return name.value;
		}

		public void Deserialize(CustomBinaryReader reader)
		{
			byte length = reader.ReadByte();
			var nameBytes = reader.ReadBytes(length);
			// Skips the zero terminator.
			reader.ReadByte();

			value = Encoding.UTF8.GetString(nameBytes);
		}

		public void Serialize(CustomBinaryWriter writer)
		{
			var bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
			// The length is capped at 127, so a 200-byte name writes length 127 and only its first
			// 127 bytes.
			var length = (byte)Math.Min(maxNameLength, bytes.Length);
			writer.Write(length);
			writer.Write(bytes, 0, length);
			writer.Write((byte)0);
		}
	}
}
