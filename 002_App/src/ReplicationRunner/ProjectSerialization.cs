/*
 * Saves a model session's project into a compressed temporary file, and loads projects back from
 * plain or gzip streams as non-interactive sessions. SaveToTempFile can import tables and run a
 * prepare callback before writing, then returns an open handle to the file. LoadModel checks the
 * stream header through UnwrapGzip to decide whether to decompress, then takes the named model
 * from the loaded project.
 */
namespace ReplicationRunner;

using System;
using System.IO;
using System.IO.Compression;
using App.Experiments;
using ComponentExtensions;
using Constraints;
using GalteZa.Extensions;
using Support;
using Tables;
using Xml;

/// <summary>
///   Writes model sessions to compressed temporary files and loads them back.
/// </summary>
internal static class ProjectSerialization {

  public static FileStream SaveToTempFile(ModelSession session, Action<ModelSession> prepare = null, bool importTables = true, ModelSession.RunMode runMode = ModelSession.RunMode.None) {
    if (importTables) {
      session.ImportTables(BoundTable.FlagState.Unset, 1, runMode, true, null, null);
    }
    if (prepare != null) {
      prepare(session);
    }
    string path = TempFolder.Default.GetTempFilePathWithExtension("");
    // The returned handle is opened first with DeleteOnClose, so the file is removed when the
    // caller closes it. Its ReadWrite sharing and the writer's Delete sharing let the second
    // stream write into the same path.
    var result = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite, 512, FileOptions.DeleteOnClose);
    using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete, 512, FileOptions.None)) {
      // Disposing the gzip stream before the file stream flushes the compressed data. The returned
      // handle's own position stays at the start.
      using (var zipStream = new GZipStream(fileStream, CompressionLevel.Optimal)) {
        session.Project.Save(zipStream, ProjectInfo.SaveContent.Full, flags => new ItemsDocumentWriter(ItemsDocumentWriter.ItemFlags.Hidden | ItemsDocumentWriter.ItemFlags.Locked));
      }
    }
    return result;
  }

  /// <summary>
  /// Opens the stream once to read three bytes. When they match the tested header values, it
  /// returns a factory that opens a fresh stream wrapped in decompression; otherwise it returns the
  /// original factory. openStream must therefore be callable more than once.
  /// </summary>
  static Func<Stream> UnwrapGzip(Func<Stream> openStream) {
    using (var stream = openStream()) {
      var header = new byte[3];
      if (stream.Read(header, 0, header.Length) == header.Length && header[0] == 31 && header[1] == 139 && header[2] == 8) {
        return () => new GZipStream(openStream(), CompressionMode.Decompress, false);
      }
    }
    return openStream;
  }

  public static ModelSession LoadModel(Func<Stream> openStream, string modelName, string filePath, ServiceContainer container) {
    var project = new ProjectInfo(container);
    var source = UnwrapGzip(openStream);
    project.Load(() => StreamTransforms.OpenBuffered(source), true, filePath != null ? Path.GetDirectoryName(filePath) : null, default(ModelAddInEnvironment));
    project.FileName = filePath;
    var session = project.GetModel(modelName);
    session.SetTraceEnabled(false);
    session.isInteractiveRun = false;
    return session;
  }
}
