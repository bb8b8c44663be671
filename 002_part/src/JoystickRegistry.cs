/*
 * Remembers each device seen, with its ids, instance guid, stable guid and hardware counts, so a
 * device that goes away and returns can get its old rewiredId and inputManagerId back. A record
 * matches a controller when the rewiredId is the same, or when all counts are equal and the guid
 * of the chosen kind matches. AddOrUpdate overwrites the first instance-guid match or appends a
 * new record. It then drops other records sharing that rewiredId or instance guid. That is the
 * only removal, so the list grows with each distinct device.
 */
using System;
using System.Collections.Generic;
using Rewired;
using Rewired.Interfaces;

internal partial class JoystickInputManager {
    private class JoystickRegistry {
        public enum GuidMatchKind {
            InstanceGuid = 0,
            PersistentGuid = 1
        }

        public class JoystickRecord {
            public int rewiredId;

            public Guid instanceGuid;

            public Guid stableGuid;

            public int inputManagerId;

            public int hardwareAxisCount;

            public int hardwareButtonCount;

            public int hardwareHatCount;

            /// <summary>
            /// A shared rewiredId matches before counts are compared, as in CompareIdentity. A kind
            /// outside the two enum values throws.
            /// </summary>
            public bool Matches(JoystickController c, GuidMatchKind kind) {
                if (c.rewiredId == rewiredId) {
                    return true;
                }

                if (hardwareAxisCount != c.hardwareAxisCount ||
                    hardwareButtonCount != c.hardwareButtonCount ||
                    hardwareHatCount != c.hardwareHatCount) {
                    return false;
                }

                if (kind == GuidMatchKind.InstanceGuid) {
                    return instanceGuid == c.hardwareGuid;
                }

                if (kind == GuidMatchKind.PersistentGuid) {
                    return stableGuid == c.stableGuid;
                }

                throw new ArgumentOutOfRangeException("kind");
            }
        }

        private List<JoystickRecord> _records;

        public JoystickRegistry() {
            _records = new List<JoystickRecord>();
        }

        /// <summary>
        /// Looks for a record by instance guid or rewiredId and overwrites every field from the
        /// controller, or appends a new one. After either path, no other record holds this
        /// rewiredId or instance guid.
        /// </summary>
        public void AddOrUpdate(JoystickController c) {
            if (c == null) {
                return;
            }

            int count = _records.Count;
            for (int i = 0; i < count; i++) {
                if (!_records[i].Matches(c, GuidMatchKind.InstanceGuid)) {
                    continue;
                }
                _records[i].rewiredId = c.rewiredId;
                _records[i].instanceGuid = c.hardwareGuid;
                _records[i].stableGuid = c.stableGuid;
                _records[i].inputManagerId = c.inputManagerId;
                _records[i].hardwareAxisCount = c.hardwareAxisCount;
                _records[i].hardwareButtonCount = c.hardwareButtonCount;
                _records[i].hardwareHatCount = c.hardwareHatCount;
                RemoveDuplicates(c.rewiredId, c.hardwareGuid, i);
                return;
            }

            JoystickRecord item = new JoystickRecord {
                rewiredId = c.rewiredId,
                instanceGuid = c.hardwareGuid,
                stableGuid = c.stableGuid,
                inputManagerId = c.inputManagerId,
                hardwareAxisCount = c.hardwareAxisCount,
                hardwareButtonCount = c.hardwareButtonCount,
                hardwareHatCount = c.hardwareHatCount
            };
            _records.Add(item);
            RemoveDuplicates(c.rewiredId, c.hardwareGuid, _records.Count - 1);
        }

        /// <summary>
        /// Returns true at the first record matching by the given kind, false when none does.
        /// </summary>
        public bool ContainsRecord(JoystickController c, GuidMatchKind kind) {
            int count = _records.Count;
            int i = 0;
            while (true) {
                if (i < count) {
                    if (_records[i].Matches(c, kind)) {
                        break;
                    }

                    i++;
                    continue;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs lazily: records are tested as the caller enumerates. MatchRegistryRecords leaves
        /// its loop before AddOrUpdate changes the list.
        /// </summary>
        public IEnumerable<JoystickRecord> FindRecords(JoystickController c, GuidMatchKind kind) {
            int count = _records.Count;
            for (int i = 0; i < count; i++) {
                if (_records[i].Matches(c, kind)) {
                    yield return _records[i];
                }
            }
        }

        /// <summary>
        /// Walks backward, so RemoveAt never shifts an index still to be visited. keepIndex is
        /// reached before any lower index is removed, so it still points at the kept record.
        /// </summary>
        private void RemoveDuplicates(int rewiredId, Guid instanceGuid, int keepIndex) {
            for (int i = _records.Count - 1; i >= 0; i--) {
                if (i == keepIndex) {
                    continue;
                }
                if (_records[i].rewiredId == rewiredId || _records[i].instanceGuid == instanceGuid) {
                    _records.RemoveAt(i);
                }
            }
        }
    }
}
