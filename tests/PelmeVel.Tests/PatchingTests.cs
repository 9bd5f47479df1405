/*
 * Tests for reading and applying patch files and for decoding VCDIFF deltas, using sample files
 * from the repository's test data folder. Patch bytes come from PatchFile.Build, whose rows are a
 * command type, a filename and optional data. Type 1 adds a file, 3 patches it with a delta and 2
 * deletes it. Each test builds a fresh target folder under the per-test Temp, so ThreeCommands can
 * be shared and applied again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Valraria.Patching.PatchReader;
using Valraria.Patching.PatchReader.Commands;
using Xunit;

public class PatchingTests : TestBase
{
    private static readonly string Data = Path.Combine(RepoRoot, "tests", "PelmeVel.Tests", "Data");

    private static byte[] Read(string name) => File.ReadAllBytes(Path.Combine(Data, name));

    private string NewTarget()
    {
        string target = Path.Combine(Temp, "target");
        Directory.CreateDirectory(target);
        File.WriteAllBytes(Path.Combine(target, "old.txt"), Read("old.txt"));
        File.WriteAllText(Path.Combine(target, "gone.txt"), "to be deleted");
        return target;
    }

    /// <summary>
    /// Applies a patch to the target with Temp/temp as scratch space, starting at the zero-based
    /// firstCommand. When seen is given, it gets each command's filename as the reader reaches it;
    /// when seen is null, the event is ignored.
    /// </summary>
    private void Apply(byte[] patch, string target, int firstCommand = 0, List<string> seen = null)
    {
        var reader = new PatchReader(new MemoryStream(patch));
        reader.CurrentCommandChanged += (_, e) => seen?.Add(e.Command.Filename);
        reader.ApplyPatch(new DirectoryInfo(target), new DirectoryInfo(Path.Combine(Temp, "temp")), firstCommand);
    }

    private static readonly byte[] ThreeCommands = PatchFile.Build(
        new object[] { 1, "Data/new.txt", Encoding.UTF8.GetBytes("added") },
        new object[] { 3, "old.txt", Read("old-new.vcdiff") },
        new object[] { 2, "gone.txt" });

    [Fact]
    public void PatchReaderAppliesAddPatchAndDeleteInOrder()
    {
        string target = NewTarget();
        var seen = new List<string>();

        // All three commands run from index 0. The add creates Data/new.txt with its folder, the
        // delta turns old.txt into new.txt, and gone.txt is deleted.
        Apply(ThreeCommands, target, 0, seen);

        Assert.Equal(new[] { "Data/new.txt", "old.txt", "gone.txt" }, seen);
        Assert.Equal("added", File.ReadAllText(Path.Combine(target, "Data", "new.txt")));
        Assert.Equal(Read("new.txt"), File.ReadAllBytes(Path.Combine(target, "old.txt")));
        Assert.False(File.Exists(Path.Combine(target, "gone.txt")));
    }

    [Fact]
    public void PatchReaderStartsAtFirstCommand()
    {
        string target = NewTarget();

        // Index 2 skips the add and the patch, so only the third command, the delete of gone.txt,
        // runs.
        Apply(ThreeCommands, target, 2);

        Assert.False(File.Exists(Path.Combine(target, "Data", "new.txt")));
        Assert.Equal(Read("old.txt"), File.ReadAllBytes(Path.Combine(target, "old.txt")));
        Assert.False(File.Exists(Path.Combine(target, "gone.txt")));
    }

    [Fact]
    public void PatchReaderRefusesBadPatches()
    {
        string target = NewTarget();

        // A path that climbs out of the target must be refused before anything is written to Temp,
        // the target's parent folder.
        Assert.Throws<InvalidDataException>(() => Apply(PatchFile.Build(new object[] { 1, "../outside.txt", new byte[1] }), target));
        Assert.False(File.Exists(Path.Combine(Temp, "outside.txt")));
        // 9 is not one of the command types, and "NOPE" in place of the "VPAT" magic is refused as
        // well.
        Assert.Throws<InvalidDataException>(() => Apply(PatchFile.Build(new object[] { 9, "old.txt" }), target));
        Assert.Throws<InvalidDataException>(() => Apply(Encoding.ASCII.GetBytes("NOPE\0\0\0\0"), target));

        // A delta cut short fails inside its command and leaves the file as it was.
        byte[] delta = Read("old-new.vcdiff");
        // Dropping the last 10 bytes makes the delta end early. The reader must then fail with an
        // IOException and leave old.txt unchanged.
        Array.Resize(ref delta, delta.Length - 10);
        Assert.ThrowsAny<IOException>(() => Apply(PatchFile.Build(new object[] { 3, "old.txt", delta }), target));
        Assert.Equal(Read("old.txt"), File.ReadAllBytes(Path.Combine(target, "old.txt")));
    }

    private static byte[] Decode(byte[] source, byte[] delta)
    {
        var target = new MemoryStream();
        // A null source is passed through as a null stream, which is how a delta that needs no
        // source is decoded.
        new VcdiffDeltaTool().Decode(source == null ? null : new MemoryStream(source), new MemoryStream(delta), target);
        return target.ToArray();
    }

    [Fact]
    public void VcdiffDecodesXdelta3OutputWithAndWithoutSource()
    {
        Assert.Equal(Read("new.txt"), Decode(Read("old.txt"), Read("old-new.vcdiff")));
        Assert.Equal(Read("new.txt"), Decode(null, Read("new.vcdiff")));
    }

    [Fact]
    public void VcdiffRefusesBadChecksumsAndUnsupportedDeltas()
    {
        byte[] delta = Read("old-new.vcdiff");
        // Flipping the ASCII case bit of the first letter of text the delta adds changes the
        // decoded output, so it no longer matches the checksum the delta carries.
        int added = Encoding.ASCII.GetString(delta).IndexOf("LINE SEVEN", StringComparison.Ordinal);
        delta[added] ^= 0x20;
        var checksum = Assert.Throws<InvalidDataException>(() => Decode(Read("old.txt"), delta));
        Assert.Contains("checksum", checksum.Message);

        // This delta was made against old.txt, so decoding it with no source must fail.
        Assert.Throws<InvalidDataException>(() => Decode(null, Read("old-new.vcdiff")));
        byte[] secondary = Read("new.vcdiff");
        // Byte 4 of a VCDIFF file is the header indicator. Its 0x01 bit announces a secondary
        // compressor, which the decoder rejects with NotSupportedException.
        secondary[4] |= 0x01;
        Assert.Throws<NotSupportedException>(() => Decode(null, secondary));
    }
}
