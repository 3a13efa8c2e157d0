/*
 * Failures of file I/O and parsing come back as failed Results, and Logged also writes each one to
 * the log4net error log. XmlDeserialize and XmlSerialize move any XML-serializable type to and
 * from a file. The two SemiColonSeparated methods turn a ConfigurationPortation into the
 * ';'-separated text and back, and CompressFolder zips a folder. The class keeps no state besides
 * constants, so the shared Instance can be used from anywhere.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Jalterex.Functional;
using log4net;

namespace FMB.Portation
{
    /// <summary>
    /// Reads and writes the program's files: XML documents, configuration files of "id:value" entries separated
    /// by ';' (headed by SpecId, Version and HwVersion entries), and zip archives of a folder.
    /// </summary>
    public sealed class FileStore
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const char EntrySeparator = ';';
        private const char ValueSeparator = ':';
        private const string SpecIdKey = "SpecId";
        private const string VersionKey = "Version";
        private const string HwVersionKey = "HwVersion";

        public static FileStore Instance { get; } = new FileStore();

        public Result<T> XmlDeserialize<T>(string path, bool logErrors = true)
        {
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    return Result.Ok((T)new XmlSerializer(typeof(T)).Deserialize(stream));
                }
            }
            catch (Exception exception)
            {
                // GetBaseException reaches the innermost error behind the serializer's wrapping
                // exception. With logErrors false the failure is still returned but not logged.
                return Result.Fail<T>(Logged($"Failed to read {path}: {exception.GetBaseException().Message}", exception, logErrors));
            }
        }

        public Result XmlSerialize<T>(T value, string path)
        {
            try
            {
                // The output is indented, and XmlWriter.Create replaces any existing file at path.
                using (var writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true }))
                {
                    new XmlSerializer(typeof(T)).Serialize(writer, value);
                }
                return Result.Ok();
            }
            catch (Exception exception)
            {
                return Result.Fail(Logged($"Failed to write {path}: {exception.GetBaseException().Message}", exception));
            }
        }

        public Result<ConfigurationPortation> SemiColonSeparatedDeserialize(string path)
        {
            string text;
            try
            {
                text = File.ReadAllText(path);
            }
            catch (Exception exception)
            {
                return Result.Fail<ConfigurationPortation>(Logged($"Failed to read {path}: {exception.Message}", exception));
            }

            var portation = new ConfigurationPortation();
            // Entries are split on ';' and trimmed of line breaks only, so spaces stay part of
            // keys and values. Empty entries, such as the one after the final ';', are dropped.
            foreach (var entry in text.Split(EntrySeparator).Select(x => x.Trim('\r', '\n')).Where(x => x.Length > 0))
            {
                // Only the first ':' splits the entry, so a value may itself contain ':'. With no
                // ':' (IndexOf gives -1) or a leading one, the key is empty, so the entry fails
                // every key test and the read fails as malformed.
                var separator = entry.IndexOf(ValueSeparator);
                var key = separator > 0 ? entry.Substring(0, separator) : string.Empty;
                var value = entry.Substring(separator + 1);
                // NumberStyles.None accepts digits only. "SpecId:12" sets 12, while "SpecId:-1" or
                // "SpecId: 12" falls through to the id test, where "SpecId" is not a number, and
                // the whole read fails.
                if (key == SpecIdKey && int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out var specId))
                    portation.SpecId = specId;
                else if (key == VersionKey)
                    portation.Version = value;
                else if (key == HwVersionKey)
                    portation.HwVersion = value;
                else if (int.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out var id))
                    portation.ConfigurationPortationItems.Add(new ConfigurationPortationItem { Id = id, Value = value });
                else
                    return Result.Fail<ConfigurationPortation>(Logged($"Malformed entry \"{entry}\" in {path}"));
            }
            // Repeated ids are all kept in file order, and a later SpecId, Version or HwVersion
            // entry replaces an earlier one. The first malformed entry aborts the read and returns
            // no partial result.
            return Result.Ok(portation);
        }

        public Result SemiColonSeparatedSerialize(ConfigurationPortation portation, string path)
        {
            // The three header entries come first. SpecId 1 with null versions gives
            // "SpecId:1;Version:;HwVersion:;", which reads back with Version and HwVersion as
            // empty strings rather than null.
            var text = new StringBuilder()
                .Append(SpecIdKey).Append(ValueSeparator).Append(portation.SpecId).Append(EntrySeparator)
                .Append(VersionKey).Append(ValueSeparator).Append(portation.Version).Append(EntrySeparator)
                .Append(HwVersionKey).Append(ValueSeparator).Append(portation.HwVersion).Append(EntrySeparator);
            foreach (var item in portation.ConfigurationPortationItems)
            {
                // A ';' inside a value would split it into two entries on reading, so such an item
                // fails the whole write before the file is touched. A ':' is allowed, because
                // reading splits at the first one.
                if (item.Value != null && item.Value.IndexOf(EntrySeparator) >= 0)
                    return Result.Fail(Logged($"Value of parameter {item.Id} contains '{EntrySeparator}'"));
                text.Append(item.Id).Append(ValueSeparator).Append(item.Value).Append(EntrySeparator);
            }
            try
            {
                // WriteAllText replaces any existing file at path.
                File.WriteAllText(path, text.ToString());
                return Result.Ok();
            }
            catch (Exception exception)
            {
                return Result.Fail(Logged($"Failed to write {path}: {exception.Message}", exception));
            }
        }

        /// <summary>
        /// Zips the folder's files into zipPath with the framework's zip, which has no password protection.
        /// </summary>
        public Result CompressFolder(string zipPath, string password, string folder)
        {
            // Any non-empty password fails at once, before the folder is read or the archive is
            // created.
            if (!string.IsNullOrEmpty(password))
                return Result.Fail(Logged("Password protected archives are not supported"));
            try
            {
                // CreateFromDirectory throws when zipPath already exists or the folder is missing,
                // and either case becomes a failed Result.
                ZipFile.CreateFromDirectory(folder, zipPath);
                return Result.Ok();
            }
            catch (Exception exception)
            {
                return Result.Fail(Logged($"Failed to compress {folder}: {exception.Message}", exception));
            }
        }

        /// <summary>
        /// Logs at error level only when log is true and returns the message unchanged, so a caller
        /// can build Result.Fail from it in one expression.
        /// </summary>
        private static string Logged(string error, Exception exception = null, bool log = true)
        {
            if (log)
                Log.Error(error, exception);
            return error;
        }
    }
}
