/*
 * Keeps lists of BoundsValue grouped first by a target string and then by a key, filled through
 * SetGroup and read through GetGroup or Groups. Save writes the nested maps as count-prefixed
 * sections, and Load clears the store and reads the same layout back, so the two methods must
 * change together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ModelHelpers;

namespace ReplicationRunner
{
    internal class GroupStore
    {
        /// <summary>
        /// An inner dictionary exists for a target only once SetGroup has been called for it.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, List<BoundsValue>>> groups = new Dictionary<string, Dictionary<string, List<BoundsValue>>>();

        public void SetGroup(string target, string key, IEnumerable<BoundsValue> values)
        {
            Dictionary<string, List<BoundsValue>> group = (Dictionary<string, List<BoundsValue>>)null;
            if (!this.groups.TryGetValue(target, out group))
            {
                group = new Dictionary<string, List<BoundsValue>>();
                this.groups[target] = group;
            }
            group[key] = new List<BoundsValue>(values);
        }

        /// <summary>
        /// Returns the live inner dictionary, so edits through it change the store; an unknown
        /// target gives null rather than an empty dictionary.
        /// </summary>
        public Dictionary<string, List<BoundsValue>> GetGroup(string target)
        {
            Dictionary<string, List<BoundsValue>> listDictionary = (Dictionary<string, List<BoundsValue>>)null;
            if (this.groups.TryGetValue(target, out listDictionary))
                return listDictionary;
            else
            {
                return null;
            }
        }

        public Dictionary<string, Dictionary<string, List<BoundsValue>>> Groups => this.groups;

        public byte[] ToBytes()
        {
            MemoryStream memoryStream = new MemoryStream();
            this.Save((Stream)memoryStream);
            return memoryStream.ToArray();
        }

        public void Save(Stream stream)
        {
            // Disposing the writer also closes the caller's stream; ToBytes still works because
            // MemoryStream.ToArray is valid after the stream is closed.
            using (BinaryWriter binaryWriter = new BinaryWriter(stream))
            {
                // Example: one target "A" holding key "k" with two values writes 1, "A", 1, "k", 2
                // and then the two records.
                binaryWriter.Write(groups.Count);
                foreach (var targetEntry in groups)
                {
                    binaryWriter.Write(targetEntry.Key);

                    binaryWriter.Write(targetEntry.Value.Count);
                    foreach (var pathEntry in targetEntry.Value)
                    {
                        binaryWriter.Write(pathEntry.Key);

                        binaryWriter.Write(pathEntry.Value.Count);
                        foreach (BoundsValue rule in pathEntry.Value)
                        {
                            rule.Write(binaryWriter);
                        }
                    }
                }
            }
        }

        public void Load(Stream stream, CancellationToken cancellationToken)
        {
            using (BinaryReader binaryReader = new BinaryReader(stream))
            {
                // Clearing first makes the loaded data replace what was held; a read that fails
                // partway leaves only the groups rebuilt so far.
                this.groups.Clear();
                int num1 = binaryReader.ReadInt32();
                for (int index1 = 0; index1 < num1; ++index1)
                {
                    string key = binaryReader.ReadString();
                    int num2 = binaryReader.ReadInt32();
                    Dictionary<string, List<BoundsValue>> pathDictionary = new Dictionary<string, List<BoundsValue>>();
                    this.groups[key] = pathDictionary;
                    for (int index2 = 0; index2 < num2; ++index2)
                    {
                        string pathId = binaryReader.ReadString();
                        int num3 = binaryReader.ReadInt32();
                        List<BoundsValue> rules = new List<BoundsValue>();
                        pathDictionary[pathId] = rules;
                        for (int index3 = 0; index3 < num3; ++index3)
                        {
                            // Read has to consume exactly the bytes one Write produced, or every
                            // later count and string is read from the wrong offset.
                            BoundsValue boundsValue = BoundsValue.Read(binaryReader);
                            rules.Add(boundsValue);
                        }
                    }
                }
            }
        }
    }
}
