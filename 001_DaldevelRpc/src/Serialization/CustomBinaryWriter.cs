/*
 * Binary writer for ISerializable objects that can also back-patch length prefixes. A zero
 * placeholder is written where a length belongs, the content follows, and the real length is later
 * written over the placeholder. Pending prefixes live on a stack, so nested prefixes must be ended
 * in reverse order of beginning.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;

namespace Daldevel.Rpc.Serialization {

    internal class CustomBinaryWriter : BinaryWriter {

        public enum LengthType {

            Byte,
            SByte,
            Short,
            UShort,
            Int,
            UInt,
            Long,
            ULong,
        }

        /// <summary>
        /// Each entry holds a placeholder's stream position and the width it was written with.
        /// </summary>
        private readonly Stack<Tuple<long, LengthType>> lengthPointers = new Stack<Tuple<long, LengthType>>();

        public CustomBinaryWriter(Stream output) : base(output) {
        }

        public void Write(ISerializable serializable) {

            serializable.Serialize(this);
        }

        public void Write(ISerializable[] serializables) {

            // The count is written as a ushort; CustomBinaryReader.ReadArray reads the same width.
            Write((ushort) serializables.Length);
            
            foreach (var serializable in serializables) {
                Write(serializable);
            }
        }

        public void BeginLengthPrefix(LengthType lengthType) {

            lengthPointers.Push(new Tuple<long, LengthType>(BaseStream.Position, lengthType));
            // A zero placeholder of the chosen width keeps the following bytes at their final
            // offsets.
            WriteLength(0, lengthType);
        }

        /// <summary>
        /// The stored length runs from the start of the placeholder to the current position, so it
        /// includes the prefix itself. A UShort prefix begun at position 10 and followed by 5 bytes
        /// ends at 17 and stores 7. Ending when no prefix is open does nothing.
        /// </summary>
        public void EndLengthPrefix() {

            if (lengthPointers.Count == 0) {
                return;
            }

            var position = BaseStream.Position;
            var entry = lengthPointers.Pop();

            // Seek takes an int offset, so positions must stay within int range.
            Seek((int) entry.Item1, SeekOrigin.Begin);
            WriteLength(position - entry.Item1, entry.Item2);
            Seek((int) position, SeekOrigin.Begin);
        }

        public void EndAllLengthPrefixes() {
            
            while (lengthPointers.Count > 0) {
                EndLengthPrefix();
            }
        }

        private void WriteLength(long length, LengthType lengthType) {

            switch (lengthType) {
                case LengthType.Byte:
                    Write((byte) length);
                    break;
                case LengthType.SByte:
                    Write((sbyte) length);
                    break;
                case LengthType.Short:
                    Write((short) length);
                    break;
                case LengthType.UShort:
                    Write((ushort) length);
                    break;
                case LengthType.Int:
                    Write((int) length);
                    break;
                case LengthType.UInt:
                    Write((uint) length);
                    break;
                case LengthType.ULong:
                    Write((ulong) length);
                    break;
                // LengthType.Long falls through to here and writes all eight bytes.
                default:
                    Write(length);
                    break;
            }
        }
    }
}
