using System;
using System.IO;
using log4net.Util;

namespace FMB.Configurator.Logging
{
    /// <summary>
    /// Converter class for exported <see cref="DateTimeConverter"/> legacy information.
    /// </summary>
    public sealed class DateTimeConverter : PatternConverter
    {
        /// <summary>
        /// Start time of inside application process.
        /// </summary>
        private static readonly DateTime StartTime = DateTime.UtcNow;

        /// <summary>
        /// Writes the time into a custom log converter.
        /// </summary>
        /// <param name="writer">
        /// Text writter entry
        /// </param>
        /// <param name="state">
        /// Used state
        /// </param>
        protected override void Convert(TextWriter writer, object state)
        {
            // StartTime is fixed once, when the type is first used, so every entry of a run gets
            // the same UTC value. Option is the format string, so "yyyyMMdd" gives one value per
            // run.
            writer.Write(StartTime.ToString(Option));
        }
    }

    /// <summary>
    /// Converter class for exported <see cref="EnvironmentVariableConverter"/> legacy information.
    /// </summary>
    public sealed class EnvironmentVariableConverter : PatternConverter
    {
        /// <summary>
        /// Writes the enviroment variable in log converter,
        ///     where enviroment variable is custom NAME computer object input to be collected as log input
        /// </summary>
        /// <param name="writer">
        /// Text writter entry
        /// </param>
        /// <param name="state">
        /// Used state
        /// </param>
        protected override void Convert(TextWriter writer, object state)
        {
            // Process is looked up first, then User, then Machine. The first non-empty value wins,
            // and nothing is written if none is set.
            EnvironmentVariableTarget[] targets = new[]
                                                  {
                                                      EnvironmentVariableTarget.Process,
                                                      EnvironmentVariableTarget.User,
                                                      EnvironmentVariableTarget.Machine
                                                  };
            var option = Option;

            foreach (var target in targets)
            {
                string variable = Environment.GetEnvironmentVariable(option, target);
                if (!string.IsNullOrEmpty(variable))
                {
                    writer.Write(variable);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Converter class for exported <see cref="SpecialFolderConverter"/> legacy information.
    /// </summary>
    public sealed class SpecialFolderConverter : PatternConverter
    {
        /// <summary>
        /// Writes the special folder path in log converter,
        ///     where special folder name is given as the converter option
        /// </summary>
        /// <param name="writer">
        /// Text writter entry
        /// </param>
        /// <param name="state">
        /// Used state
        /// </param>
        protected override void Convert(TextWriter writer, object state)
        {
            // Option is matched case-insensitively, so "localapplicationdata" gives
            // LocalApplicationData. A name that is not a SpecialFolder member throws
            // ArgumentException, and a null Option throws ArgumentNullException.
            var folderId = (Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), Option, true);
            var specialFolderPath = Environment.GetFolderPath(folderId);

            writer.Write(specialFolderPath);
        }
    }
}
