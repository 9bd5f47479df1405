/*
 * Stores the launcher Settings as XML in one file. The file stays open, exclusively by default,
 * from Load until Dispose, so each later Save rewrites it in place through the same stream, and
 * Load must run before Save. Each Settings object the store hands out points back to it through
 * Manager.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using PelmeVel.Models;

public class SettingsStore : IDisposable
{
    private readonly string _path;
    private FileStream _stream;
    private Settings _settings;

    public SettingsStore(string path) {
        _path = path;
        _settings = new Settings { Manager = this };
    }

    // Keeps the settings file open so that it can be written back later.
    public Settings Load(bool exclusive = true) {
        string directory = Path.GetDirectoryName(_path);
        if (!Directory.Exists(directory)) {
            Directory.CreateDirectory(directory);
        }
        // Existence is checked before opening, because OpenOrCreate creates an empty file that
        // could not be deserialized; a new file gets the default settings written to it instead.
        bool exists = File.Exists(_path);
        _stream = File.Open(_path, FileMode.OpenOrCreate, FileAccess.ReadWrite, exclusive ? FileShare.None : FileShare.ReadWrite);
        if (exists) {
            using (XmlReader reader = XmlReader.Create(_stream)) {
                var loaded = (Settings)new XmlSerializer(typeof(Settings)).Deserialize(reader);
                loaded.Manager = this;
                _settings = loaded;
            }
        } else {
            Save();
        }
        return _settings;
    }

    public void Save() {
        // Truncating first keeps a shorter document from leaving old bytes after its end.
        _stream.SetLength(0);
        using (XmlWriter writer = XmlWriter.Create(_stream)) {
            new XmlSerializer(typeof(Settings)).Serialize(writer, _settings);
        }
    }

    public void Dispose() {
        _stream?.Dispose();
    }
}
