/*
 * Reads and writes the pcap global header and the per-record header field by field through
 * BinaryReader and BinaryWriter, which use little-endian order whatever the magic value. Each call
 * starts at the stream's current position and returns the position after it, so a file header is
 * followed by record header and data pairs.
 */
using System;
using System.IO;

namespace GPRSNorm
{
	public class PcapFileHeader
	{
		// Atributy
		public UInt32 magic;
		public UInt16 version_major;
		public UInt16 version_minor;
		public Int32 thiszone;
		public UInt32 sigfigs;
		public UInt32 snaplen;
		public UInt32 linktype;

		// Metody
		public Int64 Deserialize(MemoryStream memStream)
		{
			// The reader is not disposed, because disposing a BinaryReader closes the underlying
			// stream that the caller keeps reading.
			BinaryReader reader = new BinaryReader(memStream);
			this.magic = reader.ReadUInt32();
			this.version_major = reader.ReadUInt16();
			this.version_minor = reader.ReadUInt16();
			this.thiszone = reader.ReadInt32();
			this.sigfigs = reader.ReadUInt32();
			this.snaplen = reader.ReadUInt32();
			this.linktype = reader.ReadUInt32();
			return memStream.Position;
		}

		public MemoryStream Serialize(MemoryStream memStream)
		{
			BinaryWriter writer = new BinaryWriter(memStream);
			writer.Write(this.magic);
			writer.Write(this.version_major);
			writer.Write(this.version_minor);
			writer.Write(this.thiszone);
			writer.Write(this.sigfigs);
			writer.Write(this.snaplen);
			writer.Write(this.linktype);
			// Flush pushes the written fields into the MemoryStream before the caller writes the
			// record data after them.
			writer.Flush();
			return memStream;
		}
	}

	public class PcapPkthdr
	{
		// Atributy
		public UInt32 tv_sec;
		public UInt32 tv_usec;
		public UInt32 caplen;
		/// <summary>
		/// Packet.Deserialize overwrites len with caplen, so after reading both hold the stored
		/// byte count.
		/// </summary>
		public UInt32 len;

		// Konstruktor

		public PcapPkthdr()
		{
			this.tv_sec = 0;
			this.tv_usec = 0;
			this.caplen = 0;
			this.len = 0;
		}

		// Metody
		public Int64 Deserialize(MemoryStream memStream)
		{
			BinaryReader reader = new BinaryReader(memStream);
			this.tv_sec = reader.ReadUInt32();
			// PcapDivide compares this field with its port number.
			this.tv_usec = reader.ReadUInt32();
			this.caplen = reader.ReadUInt32();
			this.len = reader.ReadUInt32();
			return memStream.Position;
		}
		public MemoryStream Serialize(MemoryStream memStream)
		{
			BinaryWriter writer = new BinaryWriter(memStream);
			writer.Write(this.tv_sec);
			writer.Write(this.tv_usec);
			writer.Write(this.caplen);
			writer.Write(this.len);
			writer.Flush();
			return memStream;
		}

	}
}
