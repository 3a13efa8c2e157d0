/*
 * A single instance, rooted at the Configurations folder under the application base directory,
 * scans that folder once on first use and caches each file's header as a version record.
 * FindConfiguration and SelectConfiguration search that cache, and the chosen record is kept in
 * _selected. GetCurrentConfiguration then deserializes the selected file on demand and keeps the
 * result until another version is selected or the selection is cleared. All three cached fields
 * are read and written under _sync.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using FMB.Portation;
using Jalterex.Functional;
using log4net;
using UI.Core.Config;

namespace UI.Core
{
    /// <summary>
    /// The configuration specs shipped in Configurations\ (one Configuration XML file per device model, firmware
    /// version and spec id): lists them from their headers, selects the one of the current device or the one
    /// picked offline, and loads the selected one once.
    /// </summary>
    public sealed class ConfigurationProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Lazy builds one instance per process on the first read of Instance, and the folder path
        /// is fixed at that moment.
        /// </summary>
        private static readonly Lazy<ConfigurationProvider> LazyInstance = new Lazy<ConfigurationProvider>(
            () => new ConfigurationProvider(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configurations")));

        private readonly object _sync = new object();
        private readonly string _directory;
        /// <summary>
        /// Null until the first scan and never reset after it, so files added to the folder later
        /// are not listed.
        /// </summary>
        private ExistingConfigurationVersion[] _versions;
        private ExistingConfigurationVersion _selected;
        /// <summary>
        /// The parsed spec of _selected; null means it has not been read yet or the selection has
        /// changed.
        /// </summary>
        private Configuration _configuration;

        private ConfigurationProvider(string directory)
        {
            _directory = directory;
        }

        public static ConfigurationProvider Instance => LazyInstance.Value;

        public ExistingConfigurationVersion[] ExistingConfigurationVersions
        {
            get
            {
                InitializeTransform();
                return _versions;
            }
        }

        /// <summary>
        /// Reads the versions of the shipped specs from their files' headers, once.
        /// </summary>
        public void InitializeTransform()
        {
            lock (_sync)
            {
                if (_versions == null)
                {
                    // A missing folder yields an empty array rather than an error, and files that
                    // ReadVersion rejects drop out. Files are ordered by path ignoring case, which
                    // decides which file FindConfiguration returns when two headers match.
                    _versions = Directory.Exists(_directory)
                        ? Directory.GetFiles(_directory, "*.xml").OrderBy(x => x, StringComparer.OrdinalIgnoreCase).Select(ReadVersion).Where(x => x != null).ToArray()
                        : new ExistingConfigurationVersion[0];
                    Log.InfoFormat("{0} configuration versions in {1}", _versions.Length, _directory);
                }
            }
        }

        public Result<ExistingConfigurationVersion> FindConfiguration(string hardwareVersion, string firmwareVersion, int specId)
        {
            // Hardware version is compared ignoring case, firmware version must match exactly, and
            // spec id must be equal; the first match in path order wins. A miss leaves null for
            // AsResult, with a message naming the three values.
            return ExistingConfigurationVersions
                .FirstOrDefault(x => string.Equals(x.HardwareVersion, hardwareVersion, StringComparison.OrdinalIgnoreCase)
                                     && string.Equals(x.SoftwareVersion, firmwareVersion, StringComparison.Ordinal)
                                     && x.SpecId == specId)
                .AsResult($"No configuration for {hardwareVersion} {firmwareVersion} spec id {specId}");
        }

        public Result<ExistingConfigurationVersion> SelectConfiguration(Guid identity)
        {
            // Identities are new Guids made when the cache is built, so they only mean something
            // for records taken from ExistingConfigurationVersions in this process.
            return ExistingConfigurationVersions.FirstOrDefault(x => x.Identity == identity)
                .AsResult($"No configuration {identity}")
                .OnSuccess(version =>
                {
                    lock (_sync)
                    {
                        // Selecting the same version again keeps the loaded spec; a different one
                        // drops it, so the next GetCurrentConfiguration reads the new file.
                        if (_selected != version)
                        {
                            _selected = version;
                            _configuration = null;
                        }
                    }
                });
        }

        public void UnSelectAllConfigurations()
        {
            lock (_sync)
            {
                _selected = null;
                _configuration = null;
            }
        }

        /// <summary>
        /// The selected spec, read from its file the first time.
        /// </summary>
        public Result<Configuration> GetCurrentConfiguration()
        {
            lock (_sync)
            {
                if (_configuration != null)
                    return Result.Ok(_configuration);
                if (_selected == null)
                    return Result.Fail<Configuration>("No configuration selected");

                // The file is read inside the lock, so concurrent callers wait for a single read.
                // The result is cached only on success, so a failed read is tried again on the
                // next call.
                return FileStore.Instance.XmlDeserialize<Configuration>(_selected.FilePath)
                    .OnSuccess(configuration => _configuration = configuration);
            }
        }

        public Result<Configuration> Provide()
        {
            return GetCurrentConfiguration();
        }

        private static ExistingConfigurationVersion ReadVersion(string path)
        {
            var header = new Dictionary<string, string>();
            try
            {
                using (var reader = XmlReader.Create(path))
                {
                    // Only a file whose root element is Configuration counts as a spec; any other
                    // XML file returns null.
                    if (reader.MoveToContent() != XmlNodeType.Element || reader.LocalName != "Configuration")
                        return null;

                    reader.ReadStartElement();
                    // Walks only the root's direct children: the four header elements are read as
                    // trimmed text, and a repeated one keeps its last value. Every other element
                    // is skipped whole, so the body of the spec is never parsed here.
                    while (reader.MoveToContent() == XmlNodeType.Element)
                    {
                        if (reader.LocalName == "Version" || reader.LocalName == "HwVersion" || reader.LocalName == "SpecId" || reader.LocalName == "FmType")
                            header[reader.LocalName] = reader.ReadElementContentAsString().Trim();
                        else
                            reader.Skip();
                    }
                }
            }
            catch (Exception exception) when (exception is XmlException || exception is IOException)
            {
                Log.Error($"Failed to read {path}", exception);
                return null;
            }

            header.TryGetValue("SpecId", out var specIdText);
            // SpecId defaults to 1 when the element is absent. NumberStyles.None accepts digits
            // only, so "12" gives 12, while "-1" or "+2" reject the file.
            if (!int.TryParse(specIdText ?? "1", NumberStyles.None, CultureInfo.InvariantCulture, out var specId))
            {
                Log.ErrorFormat("{0}: invalid SpecId {1}", path, specIdText);
                return null;
            }
            // Absent Version, HwVersion or FmType elements leave nulls in the record, and such a
            // record matches only null arguments in FindConfiguration.
            header.TryGetValue("Version", out var version);
            header.TryGetValue("HwVersion", out var hwVersion);
            header.TryGetValue("FmType", out var fmType);
            return new ExistingConfigurationVersion(path, version, hwVersion, fmType, specId);
        }
    }
}
