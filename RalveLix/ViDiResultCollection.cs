/*
 * A serializable list of results that also acts as a dictionary keyed by each item's ToolName.
 * Every lookup scans the list from the start and uses the first item with that name. Add rejects a
 * name that is already present, so names stay unique while items enter through this class's own
 * members, which hide the base versions.
 */
using Cognex.VisionPro.Implementation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace RalveLix
{
    [Serializable]
    public class ViDiResultCollection<T> : CogSerializableCollectionBase<T> where T : IViDiResult
    {
        public ViDiResultCollection() : base() { }
        public ViDiResultCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        [CogAutoExpand(CogPropertyGridAutoExpandConstants.Off)]
        [CogFilterThreshold(CogFilterThresholdConstants.None)]
        public new T this[string key]
        {
            get
            {
                // Returns default of T when no item has that name.
                return this.Where(t => t.ToolName == key).FirstOrDefault();
            }
            set
            {
                // Setting an unknown key appends the value. Setting a known key replaces that item
                // at the same position, so list order is kept.
                if (!ContainsKey(key))
                    Add(value);
                else
                {
                    int index = this.IndexOf(this.Where(t => t.ToolName == key).FirstOrDefault());
                    // An int index selects the base positional indexer, not this string indexer.
                    this[index] = value;
                }
            }
        }
        public new void Add(T item)
        {
            if (ContainsKey(item.ToolName))
                throw new ArgumentException(String.Format("Key {0} already exists", item.ToolName));
            else
                base.Add(item);
        }

        public bool ContainsKey(string key)
        {
            // Keys builds a fresh list of all names on every call, so each check costs a full pass
            // over the items.
            return Keys.Contains(key);
        }
        public bool Remove(string key)
        {
            if (!ContainsKey(key))
                return false;

            // this[key] resolves to the string indexer, and the found item is then removed through
            // the base item removal.
            return this.Remove(this[key]);
        }
        [Browsable(false)]
        public List<string> Keys
        {
            get
            {
                // Names come out in list order, and this list is a snapshot that later changes do
                // not update.
                return this.Select(t => t.ToolName).ToList();
            }
        }
    }
}
