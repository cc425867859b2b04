namespace ValueProviders;

using System.Linq;

[System.Reflection.DefaultMemberAttribute("Item")]
internal class TableTargetCollection : System.Collections.Generic.IEnumerable<TableTarget>, 
    System.Collections.IEnumerable, 
    Xml.INameValidator, 
    GalteZa.ITableTargets
{
    private Tables.TableModel model;
    private const string TargetsElementName = "Targets";

    /// <summary>
    /// A BindingList so that a grid bound through GetTargetList sees additions and removals as they
    /// happen.
    /// </summary>
    private System.ComponentModel.BindingList<TableTarget> targets = new System.ComponentModel.BindingList<TableTarget>();

    /// <summary>
    /// The model is what Create and the API removal methods delegate to, so targets added through
    /// the API are created and removed by the model rather than by this list directly.
    /// </summary>
    public TableTargetCollection(Tables.TableModel tableModel) {
        this.model = tableModel;
    }

    /// <summary>
    /// Adds an object to the end of the collection.
    /// </summary>
    public void Add(TableTarget target) {
        this.targets.Add(target);
    }

    /// <summary>
    /// Removes the specified item from the list, if it's there.
    /// </summary>
    public int Remove(TableTarget target) {
        // Returns the index the target had before removal, or -1 when it was not in the list and
        // nothing changed.
        int index = this.targets.IndexOf(target);
        if (index != -1) {
            this.targets.RemoveAt(index);
        }
        return index;
    }

    /// <summary>
    /// Inserts an item at the specified index in the list. 
    /// </summary>
    public void Insert(int index, TableTarget target) {
        this.targets.Insert(index, target);
    }

    /// <summary>
    /// Invokes the specified action for each item in the collection.
    /// </summary>
    public void ForEach(System.Action<TableTarget> action) {
        foreach (TableTarget target in targets) {
            action.Invoke(target);
        }
    }

    public System.ComponentModel.BindingList<TableTarget> GetTargetList() {
        return this.targets;
    }

    /// <summary>
    /// The count of targets in the model.
    /// </summary>
    public int Count {
        get {
            return this.targets.Count;
        }
    }

    /// <summary>
    /// Gets the element at the specified index.
    /// </summary>
    public TableTarget GetItem(int index) {
        return this.targets[index];
    }

    /// <summary>
    /// Get the first model object in the collection whose Name or DisplayName matches the incoming name.
    /// If no match is found, null is returned.
    /// </summary>
    public TableTarget FindByName(string name) {
        foreach (TableTarget target in this.targets) {
            // DisplayName is checked before Name for each target, so a target whose display name
            // matches wins over a later target whose Name matches; blank display names are
            // skipped.
            if (!string.IsNullOrWhiteSpace(target.DisplayName) && ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(target.DisplayName, name)) {
                return target;
            }
            if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(target.Name, name)) {
                return target;
            }
        }
        return null;
    }

    /// <summary>
    /// Find first item matching the incoming predicate.  Returns null if no items are found.
    /// </summary>
    public TableTarget FindFirst(System.Predicate<TableTarget> predicate) {
        return this.targets.Where<TableTarget>(x => predicate(x)).FirstOrDefault<TableTarget>();
    }

    internal bool Contains(TableTarget target) {
        return this.targets.Contains(target);
    }

    /// <summary>
    /// Searches for the specified object and returns the zero-based index of the first occurrence within the entire collection. 
    /// </summary>
    public int IndexOf(TableTarget target) {
        return this.targets.IndexOf(target);
    }

    /// <summary>
    /// Determines if the incoming name is a valid public identifier for this object.
    /// The name should not be empty but must also not conflict with an existing item name.
    /// out reason will be set when false is returned.
    /// </summary>
    public bool IsValidIdentifier(string name, ref string reason) {
        // FindByName is passed as the lookup, so a name clashing with either a Name or a
        // DisplayName counts as taken.
        return global::Xml.NameValidator.IsValidIdentifier(name, ref reason, this.FindByName);
    }

    /// <summary>
    /// Gets a version of the name that is valid for use as a name in this collection.
    /// </summary>
    public string GetUniqueName(string name) {
        return global::Xml.NameValidator.GetUniqueName(name, this.NameExists);
    }

    /// <summary>
    ///  Write the Table Targets to an Xml Document 
    /// </summary>
    public void WriteXml(System.Xml.XmlWriter writer) {
        int count = this.targets.Count;
        // An empty collection writes no Targets element at all, so readers must accept its
        // absence.
        if (count > 0) {
            writer.WriteStartElement("Targets");
            foreach (TableTarget target in this) {
                target.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Initialize the Table Targets from an Xml Document
    /// </summary>
    public bool ReadXml(System.Xml.XmlReader reader, Xml.XmlReadContext context, Tables.BoundTable table) { return global::Xml.XmlFormatter.ReadSimpleElement(reader, "Targets", null, x => { var target = TableTarget.ReadTargetFromXml(x, context, table); if (target != null) { targets.Add(target); return true; } return false; }); }

    #region IEnumerable<TableTarget> Members

    public System.Collections.Generic.IEnumerator<TableTarget> GetEnumerator() {
        return this.targets.GetEnumerator();
    }

    #endregion

    #region IEnumerable Members

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
        return this.targets.GetEnumerator();
    }
    #endregion
    #region ITableTargets members
    System.Collections.Generic.IEnumerator<GalteZa.ITableTarget> System.Collections.Generic.IEnumerable<GalteZa.ITableTarget>.GetEnumerator() {
        return this.targets.GetEnumerator();
    }

    int GalteZa.IDorvetecCollection<GalteZa.ITableTarget>.Count {
        get {
            return this.targets.Count;
        }
    }

    GalteZa.ITableTarget GalteZa.IDorvetecCollection<GalteZa.ITableTarget>.this[int index] {
        get {
            return this.targets[index];
        }
    }

    /// <summary>
    /// Unlike FindByName, this indexer matches only Name, not DisplayName; null throws
    /// ArgumentNullException, an empty name throws ArgumentException, and no match returns null.
    /// </summary>
    GalteZa.ITableTarget GalteZa.INamedDorvetecCollection<GalteZa.ITableTarget>.this[string name] { get { if (name == null) { throw new System.ArgumentNullException("name"); } if (name.Length == 0) { throw new System.ArgumentException(global::Xml.NameValidator.EmptyNameMessage, "name"); } return this.targets.FirstOrDefault(x => ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(x.Name, name)); } }


    GalteZa.ITableTarget GalteZa.INamedMutableDorvetecCollection<GalteZa.ITableTarget>.Create(string name) {
        // A null or empty name skips validation and lets the model choose the name.
        if (!string.IsNullOrEmpty(name)) {
            string reason = null;
            if (!this.IsValidIdentifier(name, ref reason)) {
                throw new System.ArgumentException(reason);
            }
            // Checked after IsValidIdentifier so an existing Name gets the renaming error message.
            if (((GalteZa.INamedDorvetecCollection<GalteZa.ITableTarget>)this)[name] != null) {
                throw new System.ArgumentException(string.Format(Localization.ResourceStrings.ErrorRenamingTargetToExistingName(), name));
            }
        }
        return this.model.CreateTarget(name);
    }
    GalteZa.ITableTarget GalteZa.IMutableDorvetecCollection<GalteZa.ITableTarget>.Create() {
        return this.model.CreateTarget(null);
    }
    bool GalteZa.IMutableDorvetecCollection<GalteZa.ITableTarget>.Remove(GalteZa.ITableTarget itemToRemove) {
        if (itemToRemove == null) {
            throw new System.ArgumentNullException("item");
        }
        TableTarget target = itemToRemove as TableTarget;
        if (target == null) {
            // Only TableTarget instances from this model can be removed; other ITableTarget
            // implementations throw.
            throw new System.InvalidOperationException();
        }
        return this.model.RemoveTarget(target) != null;
    }
    void GalteZa.IMutableDorvetecCollection<GalteZa.ITableTarget>.RemoveAt(int index) {
        if (index < 0 || index >= this.Count) {
            throw new System.ArgumentOutOfRangeException("index");
        }
        this.model.RemoveTarget(this.GetItem(index));
    }
    void GalteZa.IMutableDorvetecCollection<GalteZa.ITableTarget>.RemoveRange(int index, int count) {
        if (index < 0) {
            throw new System.ArgumentOutOfRangeException("index");
        }
        if (count < 0) {
            throw new System.ArgumentOutOfRangeException("count");
        }
        if (index + count > this.targets.Count) {
            throw new System.ArgumentException("index and count do not denote a valid range within the collection");
        }
        // Always removes at the same index, because each removal shifts the following items down;
        // for index 2 and count 3, items at 2, 3 and 4 go.
        for (int i = 0; i < count; i++) {
            this.model.RemoveTarget(this.GetItem(index));
        }
    }
    /// <summary>
    /// Clearing goes through RemoveRange so each target is removed via the model rather than by
    /// clearing the list.
    /// </summary>
    void GalteZa.IMutableDorvetecCollection<GalteZa.ITableTarget>.Clear() {
        ((GalteZa.IMutableDorvetecCollection<GalteZa.ITableTarget>)this).RemoveRange(0, this.targets.Count);
    }
    #endregion

    private bool NameExists(string name) {
        return this.FindByName(name) != null;
    }
}
