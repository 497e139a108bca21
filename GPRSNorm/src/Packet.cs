using System;
using System.IO;

namespace GPRSNorm
{
	public class Packet
	{
		public PcapPkthdr header;

		public Byte[] data;

		// Konstruktor
		public Packet()
		{
			this.header = new PcapPkthdr();
			this.data = new Byte[0];
		}
		// Metody
		public Int64 Deserialize(MemoryStream memStream)
		{
			this.header.Deserialize(memStream);
			long remaining = memStream.Length - memStream.Position;
			// A record that claims more bytes than remain throws instead of reading past the end.
			if (header.caplen > remaining)
			{
				throw new EndOfStreamException();
			}
			// Only caplen bytes are stored; a packet cut by the snapshot length keeps those as its
			// whole length.
			header.len = header.caplen;
			this.data = new Byte[header.len];
			for (UInt64 i = 0; i < header.len; i++)
			{
				this.data[i] = (Byte)memStream.ReadByte();
			}
			return memStream.Position;
		}

		public MemoryStream Serialize(MemoryStream memStream, int count)
		{
			memStream.Write(data, 0, count);
			return memStream;
		}
	}
}
