using System;
using System.Collections.Generic;
using Rewired;
using Rewired.Interfaces;

internal partial class JoystickInputManager {
    /// <summary>
    /// Keeps identities across the session, so a device that reconnects after dropping out of the
    /// live list can get back its rewired id and manager id. There is one record per rewired id and
    /// per instance guid.
    /// </summary>
    private class JoystickRegistry {
        public enum GuidMatchKind {
            InstanceGuid = 0,
            PersistentGuid = 1
        }

        public class JoystickRecord {
            public int rewiredId2;

            public Guid instanceGuid2;

            public Guid stableGuid;

            public int inputManagerId2;

            public int hardwareAxisCount;

            public int hardwareButtonCount;

            public int hardwareHatCount;

            /// <summary>
            /// A shared rewired id matches regardless of the counts. Otherwise the axis, button and
            /// hat counts must be equal before the chosen guid is compared.
            /// </summary>
            public bool Matches(JoystickController c, GuidMatchKind d) {
                if (c.rewiredId == rewiredId2) {
                    return true;
                }

                if (hardwareAxisCount != c.hardwareAxisCount ||
                    hardwareButtonCount != c.hardwareButtonCount ||
                    hardwareHatCount != c.hardwareHatCount) {
                    return false;
                }

                if (d == GuidMatchKind.InstanceGuid) {
                    return instanceGuid2 == c.hardwareGuid;
                }

                if (d == GuidMatchKind.PersistentGuid) {
                    return stableGuid == c.stableGuid;
                }

                throw new ArgumentOutOfRangeException("d");
            }
        }

        private List<JoystickRecord> _records;

        public JoystickRegistry() {
            _records = new List<JoystickRecord>();
        }

        /// <summary>
        /// Updates the first record matching by instance guid or rewired id, or adds one, and then
        /// drops any other record sharing either key.
        /// </summary>
        public void AddOrUpdate(JoystickController c) {
            if (c == null) {
                return;
            }

            int num = _records.Count;
            for (int i = 0; i < num; i++) {
                if (!_records[i].Matches(c, GuidMatchKind.InstanceGuid)) {
                    continue;
                }
                _records[i].rewiredId2 = c.rewiredId;
                _records[i].instanceGuid2 = c.hardwareGuid;
                _records[i].stableGuid = c.stableGuid;
                _records[i].inputManagerId2 = c.inputManagerId;
                _records[i].hardwareAxisCount = c.hardwareAxisCount;
                _records[i].hardwareButtonCount = c.hardwareButtonCount;
                _records[i].hardwareHatCount = c.hardwareHatCount;
                // Removing the other matches keeps each rewired id and each hardware guid in at
                // most one record.
                RemoveDuplicates(c.rewiredId, c.hardwareGuid, i);
                return;
            }

            JoystickRecord item = new JoystickRecord {
                rewiredId2 = c.rewiredId,
                instanceGuid2 = c.hardwareGuid,
                stableGuid = c.stableGuid,
                inputManagerId2 = c.inputManagerId,
                hardwareAxisCount = c.hardwareAxisCount,
                hardwareButtonCount = c.hardwareButtonCount,
                hardwareHatCount = c.hardwareHatCount
            };
            _records.Add(item);
            RemoveDuplicates(c.rewiredId, c.hardwareGuid, _records.Count - 1);
        }

        public bool ContainsRecord(JoystickController c, GuidMatchKind d) {
            int num = _records.Count;
            int num2 = 0;
            while (true) {
                if (num2 < num) {
                    if (_records[num2].Matches(c, d)) {
                        break;
                    }

                    num2++;
                    continue;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// The matches are produced lazily while the loop runs. Calling AddOrUpdate during the loop
        /// could change _records, so callers should stop before doing so.
        /// </summary>
        public IEnumerable<JoystickRecord> FindRecords(JoystickController c, GuidMatchKind d) {
            int count = _records.Count;
            for (int i = 0; i < count; i++) {
                if (_records[i].Matches(c, d)) {
                    yield return _records[i];
                }
            }
        }

        private void RemoveDuplicates(int rewiredId, Guid systemGuid, int keepIndex) {
            // Scans backwards so that RemoveAt does not shift indexes still to be checked; the
            // kept index is below the removals, so it stays valid.
            for (int i = _records.Count - 1; i >= 0; i--) {
                if (i == keepIndex) {
                    continue;
                }
                if (_records[i].rewiredId2 == rewiredId || _records[i].instanceGuid2 == systemGuid) {
                    _records.RemoveAt(i);
                }
            }
        }
    }
}
