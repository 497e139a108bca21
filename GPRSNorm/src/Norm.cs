/*
 * Reads a whole pcap capture into memory, rewrites its records and writes the result next to the
 * input, optionally replacing the input afterwards. ParseCommunicationArchive selects one mode or
 * a chain of two: PcapReplace removes 0x7D escapes, PcapDivide keeps only records of one port, and
 * PcapModify splits and merges the byte stream into PPP frames and text lines. PcapModify holds a
 * growing buffer packet that PacketWriteCISCO, PacketWritePPP and PacketWriteForce cut from the
 * front through PacketWrite. The helpers edit a Packet in place by changing header.len and caplen
 * together and copying data, so later steps always work on the shortened buffer.
 */
using System;
using System.IO;

namespace GPRSNorm
{
	public class Norm
	{
		/// <summary>
		/// Timeout in milliseconds, compared with GPRSTimeoutDiff; it is the starting value of the
		/// timeout field.
		/// </summary>
		public const int IP_TIMEOUT = 800;
		/// <summary>
		/// Upper bound on the bytes PcapModify lets a merged buffer reach before it flushes.
		/// </summary>
		const int MAX_BUFF_SIZE = 9000;
		const int MAX_PPP_SIZE = 2500;

		const int PPP_START = 0x7E;
		const int PPP_REPLACE = 0x7D;

		const int CHAR_CR = 0x0D;
		const int CHAR_LF = 0x0A;
		const int CHAR_SPACE = 0x20;

		/// <summary>
		/// Sentinel returned by the start-byte searches when nothing is found; callers compare
		/// against it before using the index.
		/// </summary>
		const uint INDEX_BYTE_UNDEF = uint.MaxValue;

		/// <summary>
		/// Result codes of the Pcap methods; ParseCommunicationArchive maps them to the State
		/// values with the same numbers.
		/// </summary>
		public const int ERR_CHYBA_VSTUPNEHO_SUBORU = 2;
		public const int ERR_BEZ_PARAMETROV = 1;
		public const int ANSW_OK = 0;

		/// <summary>
		/// A negative port_id means no divide step; 0 or more selects PcapDivide.
		/// </summary>
		int port_id = -1;
		uint timeout = IP_TIMEOUT;

		/*
		When sending IP packets through GPRS lines, there is a problem with BYTE_STUFFING.
		This method provides a solution how to reshape these packets.
		*/

		string fname;
		/// <summary>
		/// Intermediate "_name" file between two chained steps; fname_out_final is the "__name"
		/// result.
		/// </summary>
		string fname_out;
		string fname_out_final;
		bool replace;
		bool modify;

		private void PacketRead(MemoryStream infile, ref Packet packet)
		{
			packet.Deserialize(infile);
		}

		/// <summary>
		/// Writes the first length bytes as a new record with the packet's timestamps and removes
		/// them from the packet. A length of 0 writes the whole packet and empties it. Example: len
		/// 10 and length 4 write 4 bytes; len becomes 6 and data[0..5] holds the former bytes 4 to
		/// 9.
		/// </summary>
		private void PacketWrite(MemoryStream outfile, ref Packet packet, uint length)
		{
			PcapPkthdr header = new PcapPkthdr();

			header.len = packet.header.len;
			header.caplen = packet.header.caplen;
			header.tv_sec = packet.header.tv_sec;
			header.tv_usec = packet.header.tv_usec;

			// Caps the request at the bytes actually held.
			if (length > packet.header.len)
			{
				length = packet.header.len;
			}

			if (length != 0)
			{
				header.len = length;
				header.caplen = length;
			}

			header.Serialize(outfile);
			packet.Serialize(outfile, (int)header.caplen);

			if (length != 0)
			{
				packet.header.len -= length;
				packet.header.caplen -= length;
				// Shifts the rest to the front in place; the array keeps its old size, so bytes
				// past len are stale.
				Array.ConstrainedCopy(packet.data, (int)length, packet.data, 0, (int)packet.header.len);
			}
			else
			{
				packet.header.len = 0;
				packet.header.caplen = 0;
			}
		}

		/// <summary>
		/// Within the first length bytes, drops every 0x7D and XORs the byte after it with 0x20,
		/// compacting in place. It returns the new prefix length and shrinks len and caplen by the
		/// bytes removed. Example: 7D 5E 41 with length 3 becomes 7E 41 and returns 2.
		/// </summary>
		private uint MakeReplacement(ref Packet packet, uint length)
		{
			uint pom;

			uint offset = 0;
			pom = 0;

			bool replace = false;

			for (; pom < length; pom++)
			{
				if (packet.data[pom] == PPP_REPLACE)
				{
					replace = true;
					continue;
				}
				packet.data[offset] = packet.data[pom];

				if (replace)
				{
					packet.data[offset] = (Byte)(packet.data[offset] ^ CHAR_SPACE);
					replace = false;
				}
				offset++;
			}

			// pom now counts the dropped bytes; the array is rebuilt only when at least one was
			// dropped.
			pom = pom - offset;
			if (pom > 0)
			{
				Byte[] data = new Byte[packet.header.len - pom];
				for (int i = 0; i < packet.header.len - pom; i++)
				{
					if (i < offset)
					{
						data[i] = packet.data[i];
					}
					else
					{
						// Bytes past the processed prefix are kept, shifted left by the removed
						// count.
						data[i] = packet.data[i + pom];
					}
				}
				packet.header.len = packet.header.len - pom;
				packet.header.caplen = packet.header.caplen - pom;
				length = length - pom;
				packet.data = new Byte[packet.header.len];

				for (int i = 0; i < packet.header.len; i++)
				{
					packet.data[i] = data[i];
				}
			}

			return length;
		}

		/// <summary>
		/// Deletes the byte at position by rebuilding data one byte shorter and decrementing len
		/// and caplen.
		/// </summary>
		private void RemoveChar(ref Packet packet, uint position)
		{
			uint new_length = packet.header.len - 1;
			Byte[] data = new Byte[new_length];

			for (uint i = 0; i < new_length; i++)
			{
				if (i < position)
				{
					data[i] = packet.data[i];
				}
				else
				{
					data[i] = packet.data[i + 1];
				}
			}

			packet.header.len--;
			packet.header.caplen--;
			packet.data = new byte[packet.header.len];

			for (uint i = 0; i < packet.header.len; i++)
			{
				packet.data[i] = data[i];
			}
		}

		/*
		PPP encapsulation puts a 7E between packets. This method can removes these dividers.
		*/
		private uint RemoveDivideMark(ref Packet packet, uint position)
		{
			// Removes a 0x7E at position, then a leading 0x7E, and moves position back to match.
			// Example: 7E 41 42 7E 43 at position 3 becomes 41 42 43 and returns 2, the length of
			// the frame body.
			if (packet.header.len > position)
				if (packet.data[position] == PPP_START)
				{
					RemoveChar(ref packet, position);
				}
			if (packet.header.len > 0)
				if (packet.data[0] == PPP_START)
				{
					RemoveChar(ref packet, 0);
					position--;
				}
			return position;
		}

		/*
		This method finds the first ppp byte (0x7E)
		*/
		private uint GPRSStartByte(ref Packet packet, uint position)
		{
			// Searches from position onward and returns the first index holding 0x7E.
			for (uint i = position; i < packet.header.len; i++)
			{
				if (packet.data[i] == PPP_START)
				{
					return i;
				}
			}
			return INDEX_BYTE_UNDEF;
		}

		/// <summary>
		/// Finds the first CR or LF and returns the index of the last byte in that run of CR/LF.
		/// Example: "ab\r\ncd" returns 3, so a write of index+1 bytes ends the line after "\r\n".
		/// </summary>
		private uint CISCOStartByte(ref Packet packet)
		{
			for (uint i = 0; i < packet.header.len; i++)
			{
				if (packet.data[i] == CHAR_CR || packet.data[i] == CHAR_LF)
				{
					while (i < packet.header.len - 1)
					{
						if (packet.data[i + 1] == CHAR_CR || packet.data[i + 1] == CHAR_LF)
						{
							i++;
							continue;
						}
						break;
					}
					return i;
				}
			}
			return INDEX_BYTE_UNDEF;
		}

		/*
		These dumps could contain binary files (ASCII or non_ASCII)
		Following method determines text files from binary files 
		*/
		private bool IsASCII(Packet packet, uint length)
		{
			// True when every byte in the first length bytes is CR, LF or in 0x20..0x7D; an empty
			// range gives true.
			for (ulong i = 0; i < length & i < packet.header.len; i++)
			{
				if (packet.data[i] < CHAR_SPACE || packet.data[i] >= PPP_START)
				{
					if (packet.data[i] != CHAR_CR && packet.data[i] != CHAR_LF)
					{
						return false;
					}
				}
			}
			return true;
		}

		/*
		If IsASCII retun True, there will miss ppp protocol.
		*/
		private uint InsertProtocolPPP(ref Packet packet)
		{
			// Prepends the DEFAULT_PPP_PROTOCOL bytes, grows len and caplen by their count and
			// returns that count. The copy loop handles exactly two of them.
			uint pom_pppsize = (uint)DEFAULT_PPP_PROTOCOL.Length;
			uint pom_packetsize = packet.header.len + pom_pppsize;

			Byte[] pom_data = new byte[pom_packetsize];

			for (uint i = 0; i < pom_packetsize; i++)
			{
				if (i == 0 || i == 1)
				{
					pom_data[i] = (byte)DEFAULT_PPP_PROTOCOL[i];
					continue;
				}
				pom_data[i] = packet.data[i - pom_pppsize];
			}

			packet.header.len = packet.header.len + pom_pppsize;
			packet.header.caplen += pom_pppsize;

			packet.data = new byte[packet.header.len];

			for (uint i = 0; i < packet.header.len; i++)
			{
				packet.data[i] = pom_data[i];
			}

			return pom_pppsize;
		}

		/*
		We can have debug mode or packets of interest in the beginning of dumps. We have to skip this to find 
		0x7E byte.
		*/
		private void PacketWriteCISCO(MemoryStream outfile, ref Packet packet)
		{
			// Cuts text lines or other leading data off the buffer until it begins with 0x7E or no
			// cut point remains. A chunk ends at the end of a CR/LF run, or just before a 0x7E
			// that comes first.
			while (packet.header.len > 0)
			{
				if (packet.data[0] == PPP_START)
				{
					return;
				}
				uint gprs_start = GPRSStartByte(ref packet, 0);

				uint start = CISCOStartByte(ref packet);

				// gprs_start is at least 1 here because a leading 0x7E returned above, so
				// subtracting 1 stays in range.
				if (gprs_start < start)
					start = gprs_start - 1;

				if (start == INDEX_BYTE_UNDEF)
				{
					return;
				}

				if (IsASCII(packet, start))
				{
					start += InsertProtocolPPP(ref packet);
				};

				start = RemoveDivideMark(ref packet, start);
				start = MakeReplacement(ref packet, start);

				// start indexes the last byte of the chunk, so one is added to give a byte count.
				// Example: "ab\r\n" then 7E gives start 3, then 5 after the two inserted bytes,
				// and 6 bytes are written.
				PacketWrite(outfile, ref packet, start + 1);
			}
		}

		/*
			Very poorly implemented called when inserting error bytes in the GPRS data steam
		*/
		private void PacketWritePPP(MemoryStream outfile, ref Packet packet)
		{
			// Writes complete PPP frames while the buffer begins with 0x7E and holds another 0x7E.
			// It stops when the data does not begin with a flag, leaving the rest for later calls.
			while (packet.header.len > 0)
			{
				uint start = GPRSStartByte(ref packet, 0);

				if (start != 0)
				{
					return;
				}
				start = GPRSStartByte(ref packet, 1);

				// Two flags in a row: the first is dropped and the loop tries again.
				if (start == 1)
				{
					RemoveChar(ref packet, 0);
				}
				else if (start == INDEX_BYTE_UNDEF)
				{
					return;
				}
				else
				{
					// The flags are removed and the escapes undone; only the frame body is
					// written.
					start = RemoveDivideMark(ref packet, start);
					start = MakeReplacement(ref packet, start);
					PacketWrite(outfile, ref packet, start);
				}
				continue;
			}
		}

		/// <summary>
		/// Writes everything left as one record, with the protocol bytes added to a text buffer and
		/// only a leading 0x7E removed, since position len is out of range.
		/// </summary>
		private void PacketWriteForce(MemoryStream outfile, ref Packet packet)
		{
			if (packet.header.len == 0)
			{
				return;
			}
			if (IsASCII(packet, packet.header.len))
			{
				InsertProtocolPPP(ref packet);
			};

			uint length = RemoveDivideMark(ref packet, packet.header.len);

			length = MakeReplacement(ref packet, length);
			PacketWrite(outfile, ref packet, length);
		}

		/// <summary>
		/// Appends next's bytes to packet and takes next's timestamp, then marks next empty.
		/// </summary>
		private void PacketMerge(ref Packet packet, ref Packet packet_next)
		{
			// Resizing to len rather than the array size drops stale bytes left by PacketWrite.
			Array.Resize(ref packet.data, (int)(packet.header.len + packet_next.header.len));

			Array.ConstrainedCopy(packet_next.data, 0, packet.data, (int)packet.header.len, (int)packet_next.header.len);

			packet.header.len += packet_next.header.len;
			packet.header.caplen += packet_next.header.caplen;

			packet.header.tv_sec = packet_next.header.tv_sec;
			packet.header.tv_usec = packet_next.header.tv_usec;

			packet_next.header.len = 0;
			packet_next.header.caplen = 0;
		}

		/// <summary>
		/// Gap in milliseconds from the seconds and microseconds; the arithmetic is unsigned, so a
		/// smaller later time wraps to a very large value.
		/// </summary>
		private ulong GPRSTimeoutDiff(Packet packet, Packet packet_next)
		{
			// Example: 10 s 900000 us to 11 s 100000 us gives (1000000 + 100000 - 900000) / 1000 =
			// 200.
			return ((packet_next.header.tv_sec - packet.header.tv_sec) * 1000000ul + packet_next.header.tv_usec - packet.header.tv_usec) / 1000;
		}

		/*
		Replace just erorrs, stream stays whole
		*/
		private int PcapReplace(string file_name_in, string file_name_out)
		{
			MemoryStream infile;
			MemoryStream outfile;

			PcapFileHeader header = new PcapFileHeader();
			Packet packet = new Packet();

			try
			{
				// Any exception, including a truncated record, returns ERR_CHYBA_VSTUPNEHO_SUBORU
				// and no output file is written.
				infile = new MemoryStream(File.ReadAllBytes(file_name_in));
				outfile = new MemoryStream();

				header.Deserialize(infile);
				header.Serialize(outfile);

				while (infile.Position < infile.Length)
				{
					PacketRead(infile, ref packet);
					MakeReplacement(ref packet, packet.header.len);
					// Uses the length after MakeReplacement so each record is written whole.
					PacketWrite(outfile, ref packet, packet.header.len);
				}
			}
			catch
			{
				return ERR_CHYBA_VSTUPNEHO_SUBORU;
			}

			File.WriteAllBytes(file_name_out, outfile.ToArray());
			infile.Close();
			outfile.Close();
			return ANSW_OK;
		}

		/*
		Devides the first packet, that could contains more objects to individual packets.
		Merges more packets to one packet, is the timeount is lower than defined timout of GSM
		*/
		private int PcapModify(string file_name_in, string file_name_out)
		{
			MemoryStream infile;
			MemoryStream outfile;

			PcapFileHeader header = new PcapFileHeader();
			Packet packet_last = new Packet();
			Packet packet_actual = new Packet();

			try
			{
				infile = new MemoryStream(File.ReadAllBytes(file_name_in));
				outfile = new MemoryStream();

				header.Deserialize(infile);
				header.Serialize(outfile);

				// packet_last is the running buffer; on the first pass it is empty, so nothing is
				// written. A file with only the global header makes the first read throw and ends
				// as an input error.
				do
				{
					// Insert packet_last to file
					PacketWriteCISCO(outfile, ref packet_last);
					PacketWritePPP(outfile, ref packet_last);

					PacketRead(infile, ref packet_actual);

					// Flushes the buffer when the gap exceeds timeout, the merge would pass
					// MAX_BUFF_SIZE, or the new record starts a PPP frame.
					if ((GPRSTimeoutDiff(packet_last, packet_actual) > timeout) ||
						((packet_actual.header.len + packet_last.header.len) > MAX_BUFF_SIZE) ||
						((packet_actual.data.Length != 0) && (packet_actual.data[0] == PPP_START)))
					{
						if (packet_last.header.len > 0)
							PacketWriteForce(outfile, ref packet_last);
					}
					// The new record always joins the buffer, so output records carry the
					// timestamp of the latest merged input.
					PacketMerge(ref packet_last, ref packet_actual);
				} while (infile.Position < infile.Length);

				// The last merged packet is still held; write it as the loop writes one.
				PacketWriteCISCO(outfile, ref packet_last);
				PacketWritePPP(outfile, ref packet_last);
				PacketWriteForce(outfile, ref packet_last);
			}
			catch
			{
				return ERR_CHYBA_VSTUPNEHO_SUBORU;
			}

			File.WriteAllBytes(file_name_out, outfile.ToArray());
			infile.Close();
			outfile.Close();
			return ANSW_OK;
		}
		/*
		Divide pcap stream to only packets, that contains one from serial port, defined by port_id
		*/
		private int PcapDivide(string file_name_in, string file_name_out, int port_id)
		{
			MemoryStream infile;
			MemoryStream outfile;

			PcapFileHeader header = new PcapFileHeader();
			Packet packet = new Packet();

			try
			{
				infile = new MemoryStream(File.ReadAllBytes(file_name_in));
				outfile = new MemoryStream();

				header.Deserialize(infile);
				header.Serialize(outfile);

				while (infile.Position < infile.Length)
				{
					PacketRead(infile, ref packet);
					// The microseconds field is compared with port_id; matching records are copied
					// whole.
					if (packet.header.tv_usec == (uint)port_id)
					{
						PacketWrite(outfile, ref packet, packet.header.len);
					}
				}
			}
			catch
			{
				return ERR_CHYBA_VSTUPNEHO_SUBORU;
			}

			File.WriteAllBytes(file_name_out, outfile.ToArray());
			infile.Close();
			outfile.Close();
			return ANSW_OK;
		}

		/// <summary>
		/// Stores the options in fields and runs one mode or a two-step chain through the "_"
		/// intermediate file. Unless duplicate is set, a successful run deletes the input and
		/// intermediate and moves the "__" file to the input path.
		/// </summary>
		public Norm.State ParseCommunicationArchive(uint cas, bool nahrada, int port, string path, bool transformace, bool duplicate)
		{
			int result = 0;
			State exit_state = State.UnknownErr;
			timeout = cas;
			replace = nahrada;
			modify = transformace;
			port_id = port;
			fname = path;
			fname_out = Path.Combine(Path.GetDirectoryName(path), "_" + Path.GetFileName(path));
			fname_out_final = Path.Combine(Path.GetDirectoryName(path), "__" + Path.GetFileName(path));

			// No option set gives a parameter error; modify with replace still runs only
			// PcapModify, whose MakeReplacement already removes escapes.
			if (port_id < 0 && !replace && !modify)
			{
				result = ERR_BEZ_PARAMETROV;
			}
			else if (replace && !modify && port_id < 0)
			{
				result = PcapReplace(fname, fname_out_final);
			}
			else if (port_id >= 0 && !replace && !modify)
			{
				result = PcapDivide(fname, fname_out_final, port_id);
			}
			else if ((modify && !replace && port_id < 0) || (replace && modify && port_id < 0))
			{
				result = PcapModify(fname, fname_out_final);
			}
			else if ((port_id >= 0 && replace && !modify))
			{
				result = PcapReplace(fname, fname_out);
				// Divide runs only when the first step succeeded; otherwise its error is returned.
				if (result == ANSW_OK)
					result = PcapDivide(fname_out, fname_out_final, port_id);
			}
			else if ((port_id >= 0 && modify && !replace) || (port_id >= 0 && replace && modify))
			{
				result = PcapModify(fname, fname_out);
				if (result == ANSW_OK)
					result = PcapDivide(fname_out, fname_out_final, port_id);
			}

			// File.Delete does not fail when the intermediate file was never created.
			if (duplicate == false && result == ANSW_OK)
			{
				File.Delete(fname);
				File.Delete(fname_out);
				File.Move(fname_out_final, fname);
			}

			switch (result)
			{
				case ERR_CHYBA_VSTUPNEHO_SUBORU: exit_state = State.IOErr; break;
				case ERR_BEZ_PARAMETROV: exit_state = State.ParamErr; break;
				case ANSW_OK: exit_state = State.OK; break;
				default: exit_state = State.UnknownErr; break;
			}

			return exit_state;
		}
		/// <summary>
		/// Runs PcapModify alone, using the current timeout field: IP_TIMEOUT unless an earlier
		/// call on this instance changed it.
		/// </summary>
		public Norm.State ParseCommunicationArchive(string path, bool duplicate)
		{
			int result = 0;
			State exit_state = State.UnknownErr;
			modify = true;
			fname = path;
			fname_out = Path.Combine(Path.GetDirectoryName(path), "_" + Path.GetFileName(path));
			fname_out_final = Path.Combine(Path.GetDirectoryName(path), "__" + Path.GetFileName(path));

			result = PcapModify(fname, fname_out_final);

			if (duplicate == false && result == ANSW_OK)
			{
				File.Delete(fname);
				File.Delete(fname_out);
				File.Move(fname_out_final, fname);
			}

			switch (result)
			{
				case ERR_CHYBA_VSTUPNEHO_SUBORU: exit_state = State.IOErr; break;
				case ERR_BEZ_PARAMETROV: exit_state = State.ParamErr; break;
				case ANSW_OK: exit_state = State.OK; break;
				default: exit_state = State.UnknownErr; break;
			}

			return exit_state;
		}

		#region PPP protokol
		/// <summary>
		/// Values prepended as bytes to buffers that IsASCII accepts.
		/// </summary>
		char[] DEFAULT_PPP_PROTOCOL = { (char)0, (char)1 };


		#endregion

		/// <summary>
		/// Numbers match ANSW_OK, ERR_BEZ_PARAMETROV and ERR_CHYBA_VSTUPNEHO_SUBORU; any other
		/// result maps to UnknownErr.
		/// </summary>
		public enum State { UnknownErr = 3, IOErr = 2, ParamErr = 1, OK = 0 };
	}
}
