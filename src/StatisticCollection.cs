/*
 * Keeps statistic entries in static lists: one list per drive for top statistics, and one list for
 * folder statistics. Callers add entries per drive and clear a drive before refilling it. Readers
 * take the list for Statistics.CurrentDrive through TopStatisticData. Nothing is locked, so adds
 * and reads are expected on one thread at a time.
 */
using System.Collections.Generic;
using System.Windows;

namespace DiskStat {
    public class StatisticCollection {
        /// <summary>
        /// Keyed by the drive string exactly as passed to AddTopStatisticData, using the default
        /// case-sensitive comparer.
        /// </summary>
        private static Dictionary<string, List<StatisticCollection.Data>> DriveTopStatisticData = new Dictionary<string, List<Data>>();

        public class Data {
            private string _key = "";

            public Data(string key, long value, string description, object tag) {
                this.Key = key;
                this.Value = value;
                this.Description = description;
                this.Tag = tag;
            }

            /// <summary>
            /// Keys under 20 characters come back unchanged; longer keys keep their first and last
            /// 10 characters around "...". For example, a 30-character key is read back as 23
            /// characters. Only the getter shortens; the full key is kept.
            /// </summary>
            public string Key {
                get {
                    if (this._key.Length < 20) {
                        return this._key;
                    }
                    return this._key.Substring(0, 10) + "..." + this._key.Substring(this._key.Length - 10, 10);
                }
                set {
                    this._key = value;
                }
            }

            public long Value { get; set; }

            public string Description { get; set; }

            public object Tag { get; set; }
        }

        public static List<Data> TopStatisticData {
            get {
                // An unknown drive yields a new empty list that is not stored, so adding to it is
                // lost. A known drive returns the stored list itself.
                if (!DriveTopStatisticData.ContainsKey(Statistics.CurrentDrive)) {
                    return new List<Data>();
                }
                else {
                    return DriveTopStatisticData[Statistics.CurrentDrive];
                }
            }
        }

        /// <summary>
        /// Stays null until the first AddFolderStatisticData call.
        /// </summary>
        public static List<Data> FolderStatisticData { get; set; }

        public static void AddTopStatisticData(string drive, string key, long value, string description, object tag = null) {
            if (!DriveTopStatisticData.ContainsKey(drive)) {
                DriveTopStatisticData.Add(drive, new List<Data>());
            }

            DriveTopStatisticData[drive].Add(new StatisticCollection.Data(key, value, description, tag));
        }

        public static void AddFolderStatisticData(string key, long value, string description, object tag) {
            if (FolderStatisticData == null) {
                FolderStatisticData = new List<Data>();
            }

            FolderStatisticData.Add(new StatisticCollection.Data(key, value, description, tag));
        }

        /// <summary>
        /// Empties the list but keeps the drive's entry; an unknown drive is ignored.
        /// </summary>
        public static void ClearTopStatisticData(string drive) {
            if (DriveTopStatisticData.ContainsKey(drive)) {
                DriveTopStatisticData[drive].Clear();
            }
        }
        public static void ClearFolderStatisticData() {
            if (FolderStatisticData != null) {
                FolderStatisticData.Clear();
            }
        }
    }
}
