/*
 * Decodes a VCDIFF delta one window at a time. Decode checks the file header and any application
 * header, then calls DecodeWindow until the delta stream is used up, writing each returned window
 * to target right after the previous one. DecodeWindow first loads the window's segment, either
 * from source or from target bytes that Decode has already written. It then runs the instruction
 * section through the static code table, taking literal bytes from the data section and copy
 * addresses from the address section. Because target segments are read back from target itself,
 * Decode sets target's position again before every write.
 */
using System;
using System.IO;

namespace Valraria.Patching.PatchReader
{
    /// <summary>
    /// A VCDIFF (RFC 3284) decoder: the default code table, the near and same address caches, and
    /// windows that copy from the source or from earlier target data. Application headers are skipped
    /// and the Adler-32 window checksum that xdelta3 adds is checked. Secondary compression and custom
    /// code tables are not supported.
    /// </summary>
    public class VcdiffDeltaTool
    {
        /// <summary>
        /// Bits of the header indicator byte; the three window bits below reuse the same values
        /// because they live in a different byte.
        /// </summary>
        private const byte VcdDecompress = 0x01;
        private const byte VcdCodeTable = 0x02;
        private const byte VcdAppHeader = 0x04;
        private const byte VcdSource = 0x01;
        private const byte VcdTarget = 0x02;
        private const byte VcdAdler32 = 0x04;

        /// <summary>
        /// Instruction types as numbered by the default code table; NoOp marks an empty half of a
        /// table entry.
        /// </summary>
        private const int NoOp = 0, Add = 1, Run = 2, Copy = 3;
        /// <summary>
        /// Sizes of the near cache and of the same cache, which holds SameSize * 256 slots.
        /// </summary>
        private const int NearSize = 4, SameSize = 3;

        /// <summary>
        /// One half of a code table entry; Size 0 means the size follows as an integer in the
        /// instruction section.
        /// </summary>
        private struct Instruction
        {
            public byte Type;
            public byte Size;
            public byte Mode;
        }

        /// <summary>
        /// Indexed [instruction byte, half] and built once for all decoders.
        /// </summary>
        private static readonly Instruction[,] CodeTable = BuildDefaultCodeTable();

        /// <summary>
        /// Decodes delta against source (null when the delta needs none) and writes the result to
        /// target. Target must be readable and seekable when a window copies from earlier output.
        /// </summary>
        public void Decode(Stream source, Stream delta, Stream target)
        {
            var reader = new BinaryReader(delta);
            // The RFC 3284 header magic followed by version 0.
            if (reader.ReadByte() != 0xD6 || reader.ReadByte() != 0xC3 || reader.ReadByte() != 0xC4 || reader.ReadByte() != 0x00)
                throw new InvalidDataException("Not a VCDIFF delta.");

            byte indicator = reader.ReadByte();
            if ((indicator & (VcdDecompress | VcdCodeTable)) != 0)
                throw new NotSupportedException("Secondary compression and custom code tables are not supported.");
            // The application header is a length and that many bytes, skipped unread; a length
            // above int.MaxValue throws OverflowException through the checked cast.
            if ((indicator & VcdAppHeader) != 0)
                reader.ReadBytes(checked((int)ReadInteger(reader)));

            // Target segment positions count from here, so a target stream that already holds data
            // before the output still works.
            long targetStart = target.Position;
            long written = 0;
            // Needs a delta stream with a known Length; each pass consumes one whole window.
            while (delta.Position < delta.Length)
            {
                byte[] window = DecodeWindow(reader, source, target, targetStart, written);
                // ReadSegment may have moved target to read earlier output, so the write position
                // is set again from the bytes written so far.
                target.Position = targetStart + written;
                target.Write(window, 0, window.Length);
                written += window.Length;
            }
        }

        private static byte[] DecodeWindow(BinaryReader reader, Stream source, Stream target, long targetStart, long written)
        {
            byte windowIndicator = reader.ReadByte();
            // With neither segment bit set, the segment stays empty and copies can only reach
            // bytes of this window.
            byte[] segment = new byte[0];
            if ((windowIndicator & (VcdSource | VcdTarget)) != 0)
            {
                long segmentLength = ReadInteger(reader);
                long segmentPosition = ReadInteger(reader);
                if ((windowIndicator & VcdSource) != 0)
                {
                    if (source == null)
                        throw new InvalidDataException("The delta needs a source.");
                    segment = ReadSegment(source, segmentPosition, segmentLength);
                }
                else
                {
                    // The segment must lie wholly in output already written: with 100 bytes
                    // written, position 90 and length 20 end at 110 and are refused.
                    if (segmentPosition + segmentLength > written)
                        throw new InvalidDataException("The delta copies from target data not yet decoded.");
                    segment = ReadSegment(target, targetStart + segmentPosition, segmentLength);
                }
            }

            // Not needed, since every section below carries its own length.
            ReadInteger(reader); // length of the delta encoding
            byte[] window = new byte[checked((int)ReadInteger(reader))];
            // The delta indicator byte; any set bit means a compressed section.
            if (reader.ReadByte() != 0)
                throw new NotSupportedException("Secondary compression is not supported.");
            int dataLength = checked((int)ReadInteger(reader));
            int instructionsLength = checked((int)ReadInteger(reader));
            int addressesLength = checked((int)ReadInteger(reader));
            uint? checksum = null;
            if ((windowIndicator & VcdAdler32) != 0)
            {
                byte[] bytes = ReadExactly(reader, 4);
                // The checksum is stored big-endian.
                checksum = (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
            }

            var data = new BinaryReader(new MemoryStream(ReadExactly(reader, dataLength)));
            var instructions = new BinaryReader(new MemoryStream(ReadExactly(reader, instructionsLength)));
            var addresses = new BinaryReader(new MemoryStream(ReadExactly(reader, addressesLength)));

            // Both caches and the near slot counter start from zero for each window.
            var near = new long[NearSize];
            var same = new long[SameSize * 256];
            int nextNear = 0;
            int position = 0;
            while (instructions.BaseStream.Position < instructions.BaseStream.Length)
            {
                int index = instructions.ReadByte();
                // Each code table entry holds up to two instructions, run first half then second.
                for (int half = 0; half < 2; half++)
                {
                    Instruction instruction = CodeTable[index, half];
                    if (instruction.Type == NoOp)
                        continue;
                    // For example byte 19 is COPY mode 0 with size 0, so its size is read from the
                    // instruction section.
                    int size = instruction.Size != 0 ? instruction.Size : checked((int)ReadInteger(instructions));
                    if (position + size > window.Length)
                        throw new InvalidDataException("An instruction runs past the target window.");

                    switch (instruction.Type)
                    {
                        case Add:
                            ReadExactly(data, size).CopyTo(window, position);
                            break;
                        case Run:
                            byte value = data.ReadByte();
                            for (int i = 0; i < size; i++)
                                window[position + i] = value;
                            break;
                        case Copy:
                            // Copy addresses span the segment followed by the window decoded so
                            // far: a 1000-byte segment at window position 50 gives here = 1050.
                            long here = segment.Length + position;
                            long address = DecodeAddress(addresses, instruction.Mode, here, near, same);
                            // The near cache is filled round-robin; the same cache keeps each
                            // address in slot address mod 768.
                            near[nextNear] = address;
                            nextNear = (nextNear + 1) % NearSize;
                            same[address % same.Length] = address;
                            // An address below here points at a byte that already exists, and an
                            // overlapping copy then reads bytes this loop has just written:
                            // address here - 1 with size 5 repeats the last byte five times.
                            if (address < 0 || address >= here)
                                throw new InvalidDataException("A copy address is out of range.");
                            // Byte by byte, since a copy from the target may overlap what it writes.
                            for (int i = 0; i < size; i++, address++)
                                window[position + i] = address < segment.Length ? segment[address] : window[address - segment.Length];
                            break;
                    }
                    position += size;
                }
            }

            // The instructions must fill the window exactly, neither short nor past its end.
            if (position != window.Length)
                throw new InvalidDataException("The delta window is incomplete.");
            if (checksum.HasValue && Adler32(window) != checksum.Value)
                throw new InvalidDataException("The delta window's checksum does not match.");
            return window;
        }

        private static long DecodeAddress(BinaryReader addresses, int mode, long here, long[] near, long[] same)
        {
            // Mode 0 is an absolute address.
            if (mode == 0)
                return ReadInteger(addresses);
            // Mode 1 counts back from the current position.
            if (mode == 1)
                return here - ReadInteger(addresses);
            // Modes 2 to 5 add an offset to a near cache slot; mode 3 gives near[1] + offset.
            if (mode < 2 + NearSize)
                return near[mode - 2] + ReadInteger(addresses);
            // Modes 6 to 8 take one byte to pick a same cache slot; mode 7 with byte 10 reads
            // same[266].
            return same[(mode - 2 - NearSize) * 256 + addresses.ReadByte()];
        }

        /// <summary>
        /// Reads a VCDIFF integer: base 128, most significant digit first, the high bit set on every
        /// byte but the last.
        /// </summary>
        private static long ReadInteger(BinaryReader reader)
        {
            long value = 0;
            byte b;
            do
            {
                // Checked before the shift, so seven more bits can never overflow; 0x81 0x00
                // decodes to 128.
                if (value > (long.MaxValue >> 7))
                    throw new InvalidDataException("A VCDIFF integer is too large.");
                b = reader.ReadByte();
                value = (value << 7) | (b & 0x7Fu);
            } while ((b & 0x80) != 0);
            return value;
        }

        private static byte[] ReadExactly(BinaryReader reader, int count)
        {
            // ReadBytes returns fewer bytes at the end of the stream instead of throwing, so the
            // count is checked here.
            byte[] bytes = reader.ReadBytes(count);
            if (bytes.Length != count)
                throw new EndOfStreamException("The delta ends early.");
            return bytes;
        }

        private static byte[] ReadSegment(Stream stream, long position, long length)
        {
            // Moves the stream's position, which Decode relies on resetting before it writes.
            stream.Position = position;
            return ReadExactly(new BinaryReader(stream), checked((int)length));
        }

        private static uint Adler32(byte[] bytes)
        {
            // Adler-32 keeps two sums modulo 65521 and packs b in the high 16 bits and a in the
            // low 16 bits.
            uint a = 1, b = 0;
            foreach (byte value in bytes)
            {
                a = (a + value) % 65521;
                b = (b + a) % 65521;
            }
            return b << 16 | a;
        }

        /// <summary>
        /// The default code table of RFC 3284, section 5.6.
        /// </summary>
        private static Instruction[,] BuildDefaultCodeTable()
        {
            // The entries fill in order: 1 RUN, 18 ADD, 9 * 16 COPY (163 so far), 84 ADD-COPY
            // pairs (247) and 9 COPY-ADD pairs, reaching exactly 256.
            var table = new Instruction[256, 2];
            int index = 0;
            table[index++, 0] = new Instruction { Type = Run };
            // ADD with size 0, at index 1, takes its size from the instruction section.
            for (byte size = 0; size <= 17; size++)
                table[index++, 0] = new Instruction { Type = Add, Size = size };
            for (byte mode = 0; mode <= 8; mode++)
            {
                // For each mode, first a COPY with explicit size, then sizes 4 to 18; mode m's
                // explicit-size entry sits at index 19 + 16 * m.
                table[index++, 0] = new Instruction { Type = Copy, Mode = mode };
                for (byte size = 4; size <= 18; size++)
                    table[index++, 0] = new Instruction { Type = Copy, Size = size, Mode = mode };
            }
            for (byte mode = 0; mode <= 8; mode++)
                for (byte addSize = 1; addSize <= 4; addSize++)
                    for (byte copySize = 4; copySize <= (mode <= 5 ? 6 : 4); copySize++)
                    {
                        table[index, 0] = new Instruction { Type = Add, Size = addSize };
                        table[index++, 1] = new Instruction { Type = Copy, Size = copySize, Mode = mode };
                    }
            for (byte mode = 0; mode <= 8; mode++)
            {
                table[index, 0] = new Instruction { Type = Copy, Size = 4, Mode = mode };
                table[index++, 1] = new Instruction { Type = Add, Size = 1 };
            }
            return table;
        }
    }
}
