/*
 * Stores a passcode and a passphrase as two lines of a text file under the machine-wide
 * application data folder. The getters load the file lazily, and each setter rewrites both lines.
 * Read and write failures are passed to the optional log callback, never thrown.
 */
using System;
using System.IO;

namespace Support
{
    internal class PasscodeFileStore : Expressions2.ICredentials
    {
        /// <summary>
        /// Optional; when it is null, errors are dropped without a trace.
        /// </summary>
        private readonly Action<string> log;
        private string passphrase;
        private string passcode;

        public PasscodeFileStore(Action<string> log)
        {
            this.log = log;
        }

        private void Report(string message)
        {
            if (this.log != null)
            {
                this.log(message);
            }
        }

        /// <summary>
        /// Built fresh on every access, for example C:\ProgramData\Dorvetec\Passcode.txt on a
        /// typical Windows machine.
        /// </summary>
        private string FilePath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Dorvetec\\Passcode.txt";
            }
        }

        private void Load()
        {
            // Reads the file while either value is still null, so a file that later appears or a
            // value set to null is read again on the next get.
            if ((this.passcode == null) || (this.passphrase == null))
            {
                if (File.Exists(this.FilePath))
                {
                    try
                    {
                        // FileShare.ReadWrite lets another process keep the file open for writing
                        // while it is read.
                        using (Stream stream = new FileStream(this.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                try
                                {
                                    // The first line is the passcode and the second the
                                    // passphrase; a short file leaves the missing value null.
                                    this.passcode = reader.ReadLine();
                                    this.passphrase = reader.ReadLine();
                                }
                                catch (Exception ex)
                                {
                                    this.Report(string.Format("There was a problem reading from '{0}', message: {1}\n\nStack trace:\n{2}", this.FilePath, ex.Message, ex.StackTrace));
                                }
                            }
                        }
                    }
                    catch (IOException e)
                    {
                        this.Report(string.Format("There was an IOException reading from '{0}', message: {1}\n\nStack trace:\n{2}", this.FilePath, e.Message, e.StackTrace));
                    }
                    catch (UnauthorizedAccessException e2)
                    {
                        this.Report(string.Format("There was an UnauthorizedAccessException reading from '{0}', message: {1}\n\nStack trace:\n{2}", this.FilePath, e2.Message, e2.StackTrace));
                    }
                }
            }
        }

        /// <summary>
        /// Creates the folder when needed and overwrites the whole file with both current values.
        /// </summary>
        private void Save()
        {
            try
            {
                string directory = Path.GetDirectoryName(this.FilePath);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                using (Stream stream = new FileStream(this.FilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        // A null value is written as an empty line, which Load later reads back as
                        // an empty string rather than null.
                        writer.WriteLine(this.passcode ?? string.Empty);
                        writer.WriteLine(this.passphrase ?? string.Empty);
                    }
                }
            }
            catch (IOException e)
            {
                this.Report(string.Format("There was an IOException writing to '{0}', message: {1}\n\nStack trace:\n{2}", this.FilePath, e.Message, e.StackTrace));
            }
            catch (UnauthorizedAccessException e2)
            {
                this.Report(string.Format("There was an UnauthorizedAccessException writing to '{0}', message: {1}\n\nStack trace:\n{2}", this.FilePath, e2.Message, e2.StackTrace));
            }
        }

        /// <summary>
        /// Reading loads from the file once if needed; writing saves immediately.
        /// </summary>
        public string Passphrase
        {
            get
            {
                this.Load();
                return this.passphrase;
            }
            set
            {
                this.passphrase = value;
                this.Save();
            }
        }
        /// <summary>
        /// Works like Passphrase on the file's first line.
        /// </summary>
        public string Passcode
        {
            get
            {
                this.Load();
                return this.passcode;
            }
            set
            {
                this.passcode = value;
                this.Save();
            }
        }
    }
}
