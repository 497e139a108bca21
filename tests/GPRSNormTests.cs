/*
 * Writes small pcap captures into a temporary directory, runs Norm.ParseCommunicationArchive over
 * them with different switches, and reads the output back as each record's microsecond field and
 * hex bytes. Records carry frames bounded by 7E with 7D escapes. The tests show replace undoing
 * the escapes, modify cutting frames at the 7E flags, and a port keeping only records whose
 * microsecond field equals that port. They also check the file names used between steps and the
 * error states.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GPRSNorm;
using Xunit;

public class GPRSNormTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own directory, and Dispose deletes it with everything in it.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory("gprsnorm").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>
    /// The first and third frames each hold one escape (7D 5E and 7D 5D), the second none. The
    /// first two records share second 10, and the third is at second 20.
    /// </summary>
    private static readonly (uint Sec, uint Usec, byte[] Data)[] ThreeFrames =
    {
        (10, 0, new byte[] { 0x7E, 0x01, 0x7D, 0x5E, 0x02, 0x7E }),
        (10, 1, new byte[] { 0x7E, 0x03, 0x04, 0x7E }),
        (20, 2, new byte[] { 0x7E, 0x05, 0x7D, 0x5D, 0x06, 0x7E }),
    };

    private string WriteCapture(params (uint Sec, uint Usec, byte[] Data)[] records)
    {
        string path = Path.Combine(dir, "in.pcap");
        using var writer = new BinaryWriter(File.Create(path));
        // The 24-byte global header holds the pcap magic, version 2.4, zone, accuracy, snapshot
        // length 65535 and link type 147, all written little-endian by BinaryWriter.
        writer.Write(0xA1B2C3D4u); writer.Write((ushort)2); writer.Write((ushort)4);
        writer.Write(0); writer.Write(0u); writer.Write(65535u); writer.Write(147u);
        foreach (var r in records)
        {
            writer.Write(r.Sec); writer.Write(r.Usec);
            // Stored length and original length are both the data length here.
            writer.Write((uint)r.Data.Length); writer.Write((uint)r.Data.Length);
            writer.Write(r.Data);
        }
        return path;
    }

    private static List<(uint Usec, string Hex)> ReadCapture(string path)
    {
        var result = new List<(uint, string)>();
        using var reader = new BinaryReader(File.OpenRead(path));
        // Skips the 24-byte global header.
        reader.ReadBytes(24);
        while (reader.BaseStream.Position < reader.BaseStream.Length)
        {
            // Seconds and original length are read and dropped; only microseconds and stored bytes
            // are kept.
            reader.ReadUInt32();
            uint usec = reader.ReadUInt32();
            uint caplen = reader.ReadUInt32();
            reader.ReadUInt32();
            result.Add((usec, Convert.ToHexString(reader.ReadBytes((int)caplen))));
        }
        return result;
    }

    /// <summary>
    /// The output sits beside the input, named with two leading underscores.
    /// </summary>
    private string Output => Path.Combine(dir, "__in.pcap");

    [Fact]
    public void ReplaceUndoesByteStuffingInEveryRecord()
    {
        string path = WriteCapture(ThreeFrames);

        Assert.Equal(Norm.State.OK, new Norm().ParseCommunicationArchive(800, true, -1, path, false, true));

        // 7D 5E becomes 7E and 7D 5D becomes 7D, so 7E 01 7D 5E 02 7E reads back as 7E017E027E.
        // With duplicate true the input stays in place.
        Assert.Equal(new[] { (0u, "7E017E027E"), (1u, "7E03047E"), (2u, "7E057D067E") }, ReadCapture(Output));
        Assert.True(File.Exists(path));
    }

    [Fact]
    public void RecordCutBySnapshotLengthKeepsItsStoredBytes()
    {
        string path = WriteCapture(ThreeFrames);
        using (var file = File.OpenWrite(path))
        {
            // Offset 24+12 is the first record's original-length field; setting it to 9, above the
            // 6 stored bytes, must not change what is read.
            file.Position = 24 + 12;
            file.Write(BitConverter.GetBytes(9u));
        }

        Assert.Equal(Norm.State.OK, new Norm().ParseCommunicationArchive(800, true, -1, path, false, true));

        Assert.Equal(new[] { (0u, "7E017E027E"), (1u, "7E03047E"), (2u, "7E057D067E") }, ReadCapture(Output));
    }

    [Fact]
    public void DivideKeepsTheRecordsOfThePort()
    {
        string path = WriteCapture(ThreeFrames);

        // With replace and modify off, port 1 runs the port filter alone and keeps only the second
        // record.
        Assert.Equal(Norm.State.OK, new Norm().ParseCommunicationArchive(800, false, 1, path, false, true));

        Assert.Equal(new[] { (1u, "7E03047E") }, ReadCapture(Output));
    }

    [Fact]
    public void ModifyCutsFramesAndWritesTheLastOne()
    {
        string path = WriteCapture(ThreeFrames);

        Assert.Equal(Norm.State.OK, new Norm().ParseCommunicationArchive(800, false, -1, path, true, true));

        // Modify drops the 7E flags, undoes the escapes and keeps each record's timestamp.
        Assert.Equal(new[] { (0u, "017E02"), (1u, "0304"), (2u, "057D06") }, ReadCapture(Output));
    }

    [Fact]
    public void ReplaceThenDivideGoesThroughTheUnderscoreFile()
    {
        string path = WriteCapture(ThreeFrames);

        Assert.Equal(Norm.State.OK, new Norm().ParseCommunicationArchive(800, true, 2, path, false, true));

        // Replace first writes a single-underscore file with all three records, and the port
        // filter reads it to write the double-underscore output.
        Assert.Equal(3, ReadCapture(Path.Combine(dir, "_in.pcap")).Count);
        Assert.Equal(new[] { (2u, "7E057D067E") }, ReadCapture(Output));
    }

    [Fact]
    public void ModifyThenDivideKeepsThePortsFrames()
    {
        string path = WriteCapture(ThreeFrames);

        Assert.Equal(Norm.State.OK, new Norm().ParseCommunicationArchive(800, true, 2, path, true, true));

        // Modify and the port filter together leave only the third frame, cut and unescaped.
        Assert.Equal(new[] { (2u, "057D06") }, ReadCapture(Output));
    }

    [Fact]
    public void TwoArgumentOverloadRunsModify()
    {
        string path = WriteCapture(ThreeFrames);

        Assert.Equal(Norm.State.OK, new Norm().ParseCommunicationArchive(path, true));

        // The two-argument overload gives the same output as a modify run without a port.
        Assert.Equal(new[] { (0u, "017E02"), (1u, "0304"), (2u, "057D06") }, ReadCapture(Output));
    }

    [Fact]
    public void WithoutDuplicateTheResultTakesTheInputsPlace()
    {
        string path = WriteCapture(ThreeFrames);

        Assert.Equal(Norm.State.OK, new Norm().ParseCommunicationArchive(800, true, 2, path, false, false));

        // With duplicate false the result replaces the input, and no underscore file is left in
        // the directory.
        Assert.Equal(new[] { (2u, "7E057D067E") }, ReadCapture(path));
        Assert.Equal(new[] { path }, Directory.GetFiles(dir));
    }

    [Fact]
    public void NoModeGivesParamErrAndWritesNothing()
    {
        string path = WriteCapture(ThreeFrames);

        // With replace, modify and a port all off there is nothing to do: ParamErr, and no file is
        // written.
        Assert.Equal(Norm.State.ParamErr, new Norm().ParseCommunicationArchive(800, false, -1, path, false, false));

        Assert.Equal(new[] { path }, Directory.GetFiles(dir));
    }

    [Fact]
    public void UnreadableInputGivesIOErr()
    {
        string path = Path.Combine(dir, "missing.pcap");

        Assert.Equal(Norm.State.IOErr, new Norm().ParseCommunicationArchive(800, true, -1, path, false, true));
    }

    [Fact]
    public void FailedFirstStepStopsDivideOnAnOldUnderscoreFile()
    {
        // An older valid _in.pcap lies where replace would write, and the input is 10 zero bytes,
        // too short for a pcap header.
        File.Move(WriteCapture(ThreeFrames), Path.Combine(dir, "_in.pcap"));
        string path = Path.Combine(dir, "in.pcap");
        File.WriteAllBytes(path, new byte[10]);

        // The failed replace step must stop the run before the port filter reads the old file, so
        // the input keeps its 10 bytes.
        Assert.Equal(Norm.State.IOErr, new Norm().ParseCommunicationArchive(800, true, 2, path, false, false));

        Assert.Equal(10, new FileInfo(path).Length);
    }

    [Fact]
    public void TextLineEndingInCrLfGetsThePppPrefix()
    {
        // Text ending in CR LF (0D 0A) is followed by a 7E frame in the same record.
        string path = WriteCapture((10, 0, new byte[] { 0x41, 0x54, 0x0D, 0x0A, 0x7E, 0x01, 0x02, 0x7E }));

        Assert.Equal(Norm.State.OK, new Norm().ParseCommunicationArchive(800, false, -1, path, true, true));

        // The text comes out with 00 01 in front, and the frame follows as its own record with the
        // same microseconds.
        Assert.Equal(new[] { (0u, "000141540D0A"), (0u, "0102") }, ReadCapture(Output));
    }

    [Theory]
    [InlineData(10u, 100u, new[] { "01020304" })]
    [InlineData(10u, 5000u, new[] { "01020304" })]
    [InlineData(11u, 0u, new[] { "0102", "0304" })]
    public void RecordsWithinTheTimeoutAreMergedAndCutPastIt(uint sec, uint usec, string[] expected)
    {
        // The first record opens a frame with 7E but does not close it; the second record follows
        // at the given time.
        string path = WriteCapture((10, 0, new byte[] { 0x7E, 0x01, 0x02 }), (sec, usec, new byte[] { 0x03, 0x04 }));

        // The timeout is in milliseconds: 100 µs or 5000 µs after the first record is within 800
        // ms, so the records merge into 01020304. One second later is past it, so they stay apart.
        Assert.Equal(Norm.State.OK, new Norm().ParseCommunicationArchive(800, false, -1, path, true, true));

        Assert.Equal(expected, ReadCapture(Output).Select(r => r.Hex));
    }
}
