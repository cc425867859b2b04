/*
 * Stores string settings as key=value lines in one file under the machine-wide application data
 * folder. Each SetValue, GetValue or RemoveValue call reloads the whole file. Writes then rewrite
 * the file completely from the loaded dictionary. LoadAllSetting records read failures in
 * _loadFailed, which the write paths check right after loading so an unreadable file is not
 * overwritten.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Scheduling {
    internal class SettingsFile {
        public SettingsFile() {
            _modelSettingsFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dorvetec");
            // The static name becomes the last path segment, which is opened as the file. A later
            // SetSettingsFolderName call does not affect instances already built.
            _modelSettingsFilePath = Path.Combine(_modelSettingsFilePath, GetSettingsFolderName());
        }

        public static string GetSettingsFolderName() => _localModelSettingsFile;

        public static void SetSettingsFolderName(string value) => _localModelSettingsFile = value;

        public bool SetValue(string keyName, string value) {
            var settings = LoadAllSetting();
            // A failed read means the dictionary may be partial, so nothing is stored and false is
            // returned.
            if (_loadFailed) return false;
            settings[keyName] = value;
            return StoreAllSetting(settings);
        }

        public string? GetValue(string keyName) {
            var settings = LoadAllSetting();
            // Returns null both for an absent key and when the file does not exist.
            return settings.ContainsKey(keyName) ? settings[keyName] : null;
        }

        public void RemoveValue(string keyName) {
            var settings = LoadAllSetting();
            if (_loadFailed) return;
            settings.Remove(keyName);
            StoreAllSetting(settings);
        }

        #region Impl Helpers

        private Dictionary<string, string?> LoadAllSetting() {
            var settings = new Dictionary<string, string?>();
            // Reset on every load so a previous failure does not block later writes.
            _loadFailed = false;

            // If filePath not valid (can happen in DevEdit if working directory is unknown)
            // then just exit and return the Empty file dictionary.
            if (string.IsNullOrWhiteSpace(_modelSettingsFilePath) || !File.Exists(_modelSettingsFilePath)) {
                // A missing file is not a failure: the empty dictionary lets SetValue create the
                // file.
                return settings;
            }

            try {
                using var fileStream = new FileStream(_modelSettingsFilePath, FileMode.Open, FileAccess.Read);

                using var sr = new StreamReader(fileStream, Encoding.UTF8);
                string? line;
                while ((line = sr.ReadLine()) != null) {
                    // Splits at the first '=' only, so "a=b=c" gives key "a" and value "b=c".
                    // Lines without '=' are skipped, and for a repeated key the last line wins.
                    string[] lineContent = line.Split(new char[] { '=' }, 2);
                    if (lineContent.Length == 2) {
                        settings[lineContent[0]] = lineContent[1];
                    }
                }
            }
            catch (Exception e) {
                Trace.TraceError("Exception loading settings file. Message " + e.Message);
                _loadFailed = true;
            }

            return settings;
        }
        private bool StoreAllSetting(Dictionary<string, string?> settings) {
            var saved = true;

            // The parent folder is created first so the FileStream below can open the file.
            var pathHolderFolder = Path.GetDirectoryName(_modelSettingsFilePath);
            if (pathHolderFolder is not null && !Directory.Exists(pathHolderFolder))
                _ = Directory.CreateDirectory(pathHolderFolder);

            try {
                // FileMode.Create truncates any existing file, so the file holds exactly the
                // dictionary's entries. A null value is written as "key=" and reads back as an
                // empty string.
                using (var fs = new FileStream(_modelSettingsFilePath, FileMode.Create, FileAccess.Write)) {
                    using var streamWriter = new StreamWriter(fs);
                    foreach (var setting in settings) {
                        streamWriter.WriteLine(setting.Key + "=" + setting.Value);
                    }
                }
            }
            catch (Exception) {
                saved = false;
            }

            return saved;
        }
        #endregion
        #region Data
        private readonly string _modelSettingsFilePath;
        /// <summary>
        /// Set by LoadAllSetting and read by the writers immediately after it, so a load must come
        /// before each check.
        /// </summary>
        private bool _loadFailed;
        private static string _localModelSettingsFile = "Dorvetec.Settings";
        #endregion
    }
}
