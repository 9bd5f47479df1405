using System;
using System.IO;
using System.Text;
using Valraria.Patching.PatchReader.Commands;

namespace Valraria.Patching.PatchReader
{
    public class CurrentCommandChangedEventArgs : EventArgs
    {
        public IFileCommand Command { get; }

        public CurrentCommandChangedEventArgs(IFileCommand command)
        {
            Command = command;
        }
    }

    /// <summary>
    /// Reads a patch file: the ASCII bytes "VPAT", an Int32 command count, then each command as a
    /// BinaryWriter writes it: a byte type, a string Filename, and the type's payload.
    /// </summary>
    public class PatchReader
    {
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("VPAT");

        private readonly BinaryReader _reader;

        public int CommandsCount { get; }

        /// <summary>
        /// Raised before each command that is applied.
        /// </summary>
        public event EventHandler<CurrentCommandChangedEventArgs> CurrentCommandChanged;

        public PatchReader(Stream stream)
        {
            _reader = new BinaryReader(stream, Encoding.UTF8);
            byte[] magic = _reader.ReadBytes(Magic.Length);
            if (magic.Length != Magic.Length || Encoding.ASCII.GetString(magic) != "VPAT")
                throw new InvalidDataException("Not a patch file.");
            CommandsCount = _reader.ReadInt32();
        }

        /// <summary>
        /// Applies the commands from index firstCommand on to target; temp holds new files until they
        /// are complete.
        /// </summary>
        public void ApplyPatch(DirectoryInfo target, DirectoryInfo temp, int firstCommand)
        {
            for (int i = 0; i < CommandsCount; i++)
            {
                FileCommand command = ReadCommand();
                if (i < firstCommand)
                {
                    command.Skip(_reader);
                    continue;
                }

                CurrentCommandChanged?.Invoke(this, new CurrentCommandChangedEventArgs(command));
                command.Apply(_reader, GetTargetPath(target, command.Filename), temp);
            }
        }

        private FileCommand ReadCommand()
        {
            byte type = _reader.ReadByte();
            string filename = _reader.ReadString();
            switch (type)
            {
                case 1: return new AddFileCommand(filename);
                case 2: return new DeleteFileCommand(filename);
                case 3: return new PatchFileCommand(filename);
                default: throw new InvalidDataException(string.Format("Unknown patch command {0}.", type));
            }
        }

        private static string GetTargetPath(DirectoryInfo target, string filename)
        {
            string root = target.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string path = Path.GetFullPath(Path.Combine(root, filename.Replace('/', Path.DirectorySeparatorChar)));
            if (!path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException(string.Format("\"{0}\" is outside of the target folder.", filename));
            return path;
        }
    }
}
