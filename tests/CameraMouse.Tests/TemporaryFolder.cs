/*
 * Makes a uniquely named folder under the system temp path and points an environment variable at
 * it; Dispose puts back the earlier value, where null unsets the variable, and deletes the folder
 * with its contents.
 */
using System;
using System.IO;

namespace CameraMouse.Tests
{
    /// <summary>
    /// A new folder that an environment variable names until the test is over.
    /// </summary>
    public sealed class TemporaryFolder : IDisposable
    {
        private readonly string _variable;
        private readonly string _previous;

        public TemporaryFolder(string variable)
        {
            FullPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(FullPath);
            _variable = variable;
            _previous = Environment.GetEnvironmentVariable(variable);
            Environment.SetEnvironmentVariable(variable, FullPath);
        }

        public string FullPath { get; private set; }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(_variable, _previous);
            // The recursive delete throws if a file inside is still open.
            Directory.Delete(FullPath, true);
        }
    }
}
