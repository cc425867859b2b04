/*
 * Wraps a cache provider so that its interactive and planning lists are exposed as
 * ConstraintBindingList instances with a fixed sort order. Each wrapper builds its list on the
 * first request and returns that same list afterwards. AddBuckets adds three wrappers of an
 * existing provider under "<name> By Hour", "By Day" and "By Week".
 */
using Allocation;
using Constraints;
using Support;

using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Recording {
    internal class TimeBucketConstraintSet<TList, TItem> : ICacheProvider where TList : ITypedList, IEnumerable<TItem>, new() where TItem : ITimeSpan<TItem> {
        private readonly ICacheProvider source;
        private readonly SortOrder2 sortOrder;
        private object interactiveList;
        private object planningList;
        private string interactiveLabel;
        private string planningLabel;

        private ICacheProvider GetSource() {
            return this.source;
        }
        private SortOrder2 GetSortOrder() {
            return this.sortOrder;
        }
        /// <summary>
        /// Instances are created only through CreateBuckets.
        /// </summary>
        private TimeBucketConstraintSet(ICacheProvider source, SortOrder2 sortOrder) {
            this.source = source;
            this.sortOrder = sortOrder;
        }
        private object CreateList(TList items) {
            return new ConstraintBindingList<TList, TItem>(this.GetSortOrder(), items);
        }
        public object GetInteractive(object context) {
            // A null result from the source caches nothing, so the next call asks the source
            // again. Once a list is built, the context passed to later calls is ignored.
            if(this.interactiveList == null) {
                // The direct cast throws InvalidCastException if the source returns something
                // other than TList.
                TList items = (TList)this.GetSource().GetInteractive(context);
                if(items != null) {
                    this.interactiveList = this.CreateList(items);
                }
            }
            return this.interactiveList;
        }
        public object GetPlanning(object context) {
            if(this.planningList == null) {
                TList items = (TList)this.GetSource().GetPlanning(context);
                if(items != null) {
                    this.planningList = this.CreateList(items);
                }
            }
            return this.planningList;
        }
        /// <summary>
        /// Reports the wrapper list type, not the source's value type.
        /// </summary>
        public Type CacheValueType {
            get {
                return typeof(ConstraintBindingList<TList, TItem>);
            }
        }
        public string InteractiveCacheInfo {
            get {
                return this.interactiveLabel;
            }
            set {
                this.interactiveLabel = value;
            }
        }
        public string PlanningCacheInfo {
            get {
                return this.planningLabel;
            }
            set {
                this.planningLabel = value;
            }
        }
        public static IEnumerable<(string, TimeBucketConstraintSet<TList, TItem>)> CreateBuckets(string name, ICacheProvider source) {
            // The three buckets differ only in the sort order given to the list: By Hour
            // ascending, By Day descending, By Week none.
            yield return (name + " By Hour", new TimeBucketConstraintSet<TList, TItem>(source, SortOrder2.Ascending));
            yield return (name + " By Day", new TimeBucketConstraintSet<TList, TItem>(source, SortOrder2.Descending));
            yield return (name + " By Week", new TimeBucketConstraintSet<TList, TItem>(source, SortOrder2.None));
            yield break;
        }
        public static void AddBuckets(Dictionary<string, ICacheProvider> providers, string name) {
            // Does nothing when the name is absent. All three buckets share the same source
            // provider, and an existing entry with a bucket's name is overwritten.
            if(providers.ContainsKey(name)) {
                foreach((string, TimeBucketConstraintSet<TList, TItem>) bucket in TimeBucketConstraintSet<TList, TItem>.CreateBuckets(name, providers[name])) {
                    providers[bucket.Item1] = bucket.Item2;
                }
            }
        }
    }
}
