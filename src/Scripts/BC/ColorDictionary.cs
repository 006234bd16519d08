/*
 * A sorted string-to-Color map that Unity can serialize. Before serialization it copies its
 * entries into parallel key and value lists. After deserialization it rebuilds the map from those
 * lists. Keys are lowercased in both directions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BC {
    [Serializable]
    public class ColorDictionary : SortedDictionary<string, Color>, ISerializationCallbackReceiver {
        [SerializeField]
        private List<string> keys = new List<string>();
        
        [SerializeField]
        private List<Color> values = new List<Color>();

        public void OnBeforeSerialize() {
            this.keys.Clear ();
            this.values.Clear ();
            foreach (var kvp in this) {
                keys.Add (kvp.Key.ToLower ());
                values.Add (kvp.Value);
            }
        }

        public void OnAfterDeserialize() {
            this.Clear();

            if (this.keys.Count != this.values.Count) { 
                throw new System.Exception (string.Format ("there are {0} keys and {1} values after deserialization. Make sure that both key and value types are serializable.", this.keys.Count, this.values.Count));
            }

            for (int intValue = 0; intValue < this.keys.Count; ++intValue) {
                // Keys that differ only by case, such as "Red" and "red", collide here, and Add
                // throws on the duplicate.
                this.Add (this.keys [intValue].ToLower (), this.values [intValue]);
            }
        }
    }
}
