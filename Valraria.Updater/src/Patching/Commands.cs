using System;
using System.IO;

namespace Valraria.Patching.PatchReader.Commands
{
    /// <summary>
    /// A patch command that works on one file of the target folder.
    /// </summary>
    public interface IFileCommand
    {
        /// <summary>
        /// The file's path relative to the target folder, '/' separated.
        /// </summary>
        string Filename { get; }
    }

    /// <summary>
    /// A command as read from a patch file. The payload, if any, still waits in the patch stream and
    /// is read by Apply.
    /// </summary>
    public abstract class FileCommand : IFileCommand
    {
        public string Filename { get; }

        protected FileCommand(string filename)
        {
            Filename = filename;
        }

        /// <summary>
        /// Applies the command to targetPath, the full path of Filename. New content is written into
        /// the temp folder first and moved over the file only once it is complete, so a failure leaves
        /// the file as it was.
        /// </summary>
        internal abstract void Apply(BinaryReader patch, string targetPath, DirectoryInfo temp);

        /// <summary>
        /// Skips the command's payload without applying it.
        /// </summary>
        internal virtual void Skip(BinaryReader patch)
        {
        }

        protected static void ReplaceFile(string tempFile, string targetPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
            File.Delete(targetPath);
            File.Move(tempFile, targetPath);
        }

        protected static string CreateTempFile(DirectoryInfo temp)
        {
            temp.Create();
            return Path.Combine(temp.FullName, Guid.NewGuid().ToString("N") + ".tmp");
        }
    }

    /// <summary>
    /// Type 1: the whole file follows as an Int64 length and its bytes.
    /// </summary>
    public class AddFileCommand : FileCommand
    {
        public AddFileCommand(string filename) : base(filename)
        {
        }

        internal override void Apply(BinaryReader patch, string targetPath, DirectoryInfo temp)
        {
            string tempFile = CreateTempFile(temp);
            try
            {
                using (var output = File.Create(tempFile))
                {
                    PayloadStream.Copy(patch, output);
                }
                ReplaceFile(tempFile, targetPath);
            }
            finally
            {
                File.Delete(tempFile);
            }
        }

        internal override void Skip(BinaryReader patch)
        {
            PayloadStream.Copy(patch, Stream.Null);
        }
    }

    /// <summary>
    /// Type 2: deletes the file; a missing file is no error.
    /// </summary>
    public class DeleteFileCommand : FileCommand
    {
        public DeleteFileCommand(string filename) : base(filename)
        {
        }

        internal override void Apply(BinaryReader patch, string targetPath, DirectoryInfo temp)
        {
            File.Delete(targetPath);
        }
    }

    /// <summary>
    /// Type 3: an Int64 length and a VCDIFF delta, decoded against the current file.
    /// </summary>
    public class PatchFileCommand : FileCommand
    {
        public PatchFileCommand(string filename) : base(filename)
        {
        }

        internal override void Apply(BinaryReader patch, string targetPath, DirectoryInfo temp)
        {
            var delta = new MemoryStream();
            PayloadStream.Copy(patch, delta);
            delta.Position = 0;

            string tempFile = CreateTempFile(temp);
            try
            {
                using (var source = File.OpenRead(targetPath))
                using (var output = File.Open(tempFile, FileMode.Create, FileAccess.ReadWrite))
                {
                    new VcdiffDeltaTool().Decode(source, delta, output);
                }
                ReplaceFile(tempFile, targetPath);
            }
            finally
            {
                File.Delete(tempFile);
            }
        }

        internal override void Skip(BinaryReader patch)
        {
            PayloadStream.Copy(patch, Stream.Null);
        }
    }

    internal static class PayloadStream
    {
        /// <summary>
        /// Copies a payload of an Int64 length and that many bytes; a patch that ends before them is
        /// corrupt.
        /// </summary>
        public static void Copy(BinaryReader patch, Stream output)
        {
            long remaining = patch.ReadInt64();
            var buffer = new byte[81920];
            while (remaining > 0)
            {
                int read = patch.Read(buffer, 0, (int)Math.Min(buffer.Length, remaining));
                if (read <= 0)
                    throw new EndOfStreamException("The patch file ends inside a command.");
                output.Write(buffer, 0, read);
                remaining -= read;
            }
        }
    }
}
