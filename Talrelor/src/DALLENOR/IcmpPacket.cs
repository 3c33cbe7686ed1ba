using System;

namespace Talrelor.DALLENOR
{
	/// <summary>
	/// An ICMP echo request: type 8, code 0, checksum, identifier, sequence number and data.
	/// </summary>
	public class IcmpPacket
	{
		private const byte ICMP_ECHO = 8;
		private static ushort _NextSequence = 0;

		private ushort _Identifier;
		private ushort _SequenceNumber;
		private byte[] _Data;

		public IcmpPacket(int dataSize)
		{
			_Identifier = (ushort)System.Diagnostics.Process.GetCurrentProcess().Id;
			_SequenceNumber = ++_NextSequence;
			_Data = new byte[dataSize];
			for (int i = 0; i < dataSize; ++i)
				_Data[i] = (byte)('a' + i % 23);
		}

		public byte[] ToByteArray()
		{
			byte[] packet = new byte[8 + _Data.Length];
			packet[0] = ICMP_ECHO;
			packet[1] = 0;
			packet[4] = (byte)(_Identifier >> 8);
			packet[5] = (byte)_Identifier;
			packet[6] = (byte)(_SequenceNumber >> 8);
			packet[7] = (byte)_SequenceNumber;
			_Data.CopyTo(packet, 8);

			// Internet checksum: ones' complement of the ones' complement sum of 16-bit words.
			uint sum = 0;
			for (int i = 0; i < packet.Length; i += 2)
				sum += (uint)(packet[i] << 8 | (i + 1 < packet.Length ? packet[i + 1] : 0));
			while ((sum >> 16) != 0)
				sum = (sum & 0xFFFF) + (sum >> 16);
			ushort checksum = (ushort)~sum;
			packet[2] = (byte)(checksum >> 8);
			packet[3] = (byte)checksum;
			return packet;
		}
	}
}
