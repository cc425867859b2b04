/*
 * A Collection that counts every insertion, removal, replacement and clear, so callers can compare
 * ChangeCount snapshots to tell whether the contents changed.
 */
namespace Support 
{ 
    using System.Collections.Generic; 
    using System.Collections.ObjectModel; 
    internal class VersionedCollection<T0> : Collection<T0> 
    { 
        private int changeCount; 
        public int ChangeCount 
        { 
            get { return changeCount; } 
        } 

        public VersionedCollection() 
        { 
        } 

        public VersionedCollection(IEnumerable<T0> y) 
        { 
            foreach (var a in y) 
            { 
                this.Add(a); 
            } 

            // Each Add already counts through InsertItem and one more is added here, so three
            // items give a count of 4 and an empty sequence gives 1.
            changeCount++; 
        } 

        protected override void InsertItem(int y, T0 z) 
        { 
            base.InsertItem(y, z); 
            changeCount++; 
        } 

        protected override void RemoveItem(int y) 
        { 
            base.RemoveItem(y); 
            changeCount++; 
        } 

        protected override void ClearItems() 
        { 
            base.ClearItems(); 
            changeCount++; 
        } 

        protected override void SetItem(int y, T0 z) 
        { 
            base.SetItem(y, z); 
            changeCount++; 
        } 
    } 
} 
