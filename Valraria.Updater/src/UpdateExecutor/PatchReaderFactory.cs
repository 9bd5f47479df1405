/*
 * Delegate type that builds a PatchReader from a patch file stream.
 */
using System.IO;
using Valraria.Patching.PatchReader;

namespace Valraria.Updater.UpdateExecutor
{
    public delegate PatchReader PatchReaderFactory(Stream patchFileStream);
}
