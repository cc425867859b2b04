/*
 * Holds a network instance's property values and keeps its link membership consistent as route
 * links are added or removed. BindPropertyInstanceReferences caches ten property instances by
 * position. The links-type value then decides the source: no links when it is a reference, all of
 * the parent's route links when it holds 1, otherwise the member-link rows. HandleLinkAdded and
 * HandleLinkRemoved edit those rows, raise the parent's network events and, while a run is active,
 * mirror the change into the network's run space. LinkCollection exposes the same membership as an
 * ICollection and sends edits back through those two methods.
 */
namespace App.Inventory;

internal class NetworkElement : LogExpressions.ModelElement, GalteZa.INetworkElementObject, GalteZa.IElementObject, GalteZa.IPropertyObject {
    /// <summary>
    /// The property fields below are set only by their private setters, which only
    /// BindPropertyInstanceReferences calls. Until it runs, every getter returns null.
    /// </summary>
    private Storage.EnumGridProperty linksType;
    private Tables.RepeatGroup memberLinks;
    private Storage.EnumGridProperty shortestPathsGraphType;
    private Storage.NumericExpression exclusionCondition;
    private Storage.NumericExpression weightMultiplier;
    private Storage.EnumGridProperty tieBreakerRule;
    private Tables.RepeatGroup updateTriggers;
    private Storage.BoolExpression autoUpdate;
    private Storage.EnumGridProperty turnaroundMethod;
    private LogExpressions.EventDefinition updateEvent;
    /// <summary>
    /// Created on first access by the Links property and reused afterwards.
    /// </summary>
    private LinkCollection links;

    public NetworkElement(NetworkDefinition definition, string name, Dorvetec.DorvetecEnums.ElementScope scope) : base(definition, name, scope) {
    }
    /// <summary>
    /// Reads properties in the same order NetworkDefinition adds them to the root group, continuing
    /// from the index the base class returns. It then returns the index after its last property.
    /// </summary>
    protected override int BindPropertyInstanceReferences(int index) {
        index = base.BindPropertyInstanceReferences(index);
        this.SetLinksType((Storage.EnumGridProperty)this.propertyGroup[index++]);
        this.SetMemberLinks((Tables.RepeatGroup)this.propertyGroup[index++]);
        this.SetShortestPathsGraphType((Storage.EnumGridProperty)this.propertyGroup[index++]);
        this.SetExclusionCondition((Storage.NumericExpression)this.propertyGroup[index++]);
        this.SetWeightMultiplier((Storage.NumericExpression)this.propertyGroup[index++]);
        this.SetTieBreakerRule((Storage.EnumGridProperty)this.propertyGroup[index++]);
        this.SetUpdateTriggers((Tables.RepeatGroup)this.propertyGroup[index++]);
        this.SetAutoUpdate((Storage.BoolExpression)this.propertyGroup[index++]);
        this.SetTurnaroundMethod((Storage.EnumGridProperty)this.propertyGroup[index++]);
        this.SetUpdateEvent((LogExpressions.EventDefinition)this.propertyGroup[index++]);
        return index;
    }
    public Storage.EnumGridProperty LinksType() {
        return this.linksType;
    }
    private void SetLinksType(Storage.EnumGridProperty value) {
        this.linksType = value;
    }
    public Tables.RepeatGroup MemberLinks() {
        return this.memberLinks;
    }
    private void SetMemberLinks(Tables.RepeatGroup value) {
        this.memberLinks = value;
    }
    public Storage.EnumGridProperty ShortestPathsGraphType() {
        return this.shortestPathsGraphType;
    }
    private void SetShortestPathsGraphType(Storage.EnumGridProperty value) {
        this.shortestPathsGraphType = value;
    }
    public Storage.NumericExpression ExclusionCondition() {
        return this.exclusionCondition;
    }
    private void SetExclusionCondition(Storage.NumericExpression value) {
        this.exclusionCondition = value;
    }
    public Storage.NumericExpression WeightMultiplier() {
        return this.weightMultiplier;
    }
    private void SetWeightMultiplier(Storage.NumericExpression value) {
        this.weightMultiplier = value;
    }
    public Storage.EnumGridProperty TieBreakerRule() {
        return this.tieBreakerRule;
    }
    private void SetTieBreakerRule(Storage.EnumGridProperty value) {
        this.tieBreakerRule = value;
    }
    public Tables.RepeatGroup UpdateTriggers() {
        return this.updateTriggers;
    }
    private void SetUpdateTriggers(Tables.RepeatGroup value) {
        this.updateTriggers = value;
    }
    public Storage.BoolExpression AutoUpdate() {
        return this.autoUpdate;
    }
    private void SetAutoUpdate(Storage.BoolExpression value) {
        this.autoUpdate = value;
    }
    public Storage.EnumGridProperty TurnaroundMethod() {
        return this.turnaroundMethod;
    }
    private void SetTurnaroundMethod(Storage.EnumGridProperty value) {
        this.turnaroundMethod = value;
    }
    public LogExpressions.EventDefinition UpdateEvent() {
        return this.updateEvent;
    }
    private void SetUpdateEvent(LogExpressions.EventDefinition value) {
        this.updateEvent = value;
    }
    public override LogExpressions.ElementRunSpace CreateElementRunSpace(Storage.ObjectRunSpace parent, App.Experiments.ModelRun run) {
        return new NetworkRunSpace(parent, run, this);
    }
    /// <summary>
    /// True when the links type is itself a reference. It is also true when the links type holds 0
    /// and the member-link list is a reference.
    /// </summary>
    public bool UsesReferenceLinks() {
        if(!(this.LinksType().IsAReference()))
            return this.LinksType().GetStoredDouble() == 0d && this.MemberLinks().IsAReference();
        return true;
    }
    /// <summary>
    /// Adds a row naming the link only if all three hold: the member list isn't a reference, the
    /// type isn't 1 (which already spans every parent link), and the name isn't listed yet, so
    /// repeats add nothing.
    /// </summary>
    public void HandleLinkAdded(Nodes.RouteLink link) {
        if(!this.MemberLinks().IsAReference() && this.LinksType().GetStoredDouble() != 1d && !this.IsLinkedTo(link))
            this.MemberLinks().AddRow(Tables.RepeatGroup.RowInsertMode.Append)[0].StringValue = link.Name;
        this.Parent?.RaiseNetworkLinkAdded(link);
        Storage.ObjectDefinition linkParent = link.Parent;
        // The remaining steps mirror the change into the running model. They happen only while the
        // link parent's coordinator has an active run.
        if(!(linkParent.Coordinator != null && linkParent.Coordinator.HasActiveRun()))
            return;
        // The network and the link are both looked up in the current run's site-objects run space;
        // if either is missing, the call ends.
        NetworkRunSpace runSpace = this.FindRunSpace(linkParent.Coordinator.currentRun.SiteObjectsRunSpace()) as NetworkRunSpace;
        if(runSpace == null)
            return;
        Nodes.LinkElement2 linkRunSpace = link.FindRunSpace(linkParent.Coordinator.currentRun.SiteObjectsRunSpace()) as Nodes.LinkElement2;
        // Skipping links already in LinksView keeps the run space free of duplicates.
        if(linkRunSpace == null || runSpace.LinksView.Contains(linkRunSpace))
            return;
        runSpace.AddLink(linkRunSpace);
        // Shortest paths are recomputed right after the add, using the default update type.
        runSpace.UpdatePaths(default(Dorvetec.DorvetecEnums.NetworkShortestPathsUpdateType), true);
    }
    /// <summary>
    /// Mirrors HandleLinkAdded. Rows are removed only when the link is listed by name, and the
    /// run-space removal happens only if LinksView holds the link.
    /// </summary>
    public void HandleLinkRemoved(Nodes.RouteLink link) {
        if(!this.MemberLinks().IsAReference() && this.LinksType().GetStoredDouble() != 1d && this.IsLinkedTo(link))
            this.RemoveMemberLinkRows(link);
        this.Parent?.RaiseNetworkLinkRemoved(link);
        Storage.ObjectDefinition linkParent = link.Parent;
        if(!(linkParent.Coordinator != null && linkParent.Coordinator.HasActiveRun()))
            return;
        NetworkRunSpace runSpace = this.FindRunSpace(linkParent.Coordinator.currentRun.SiteObjectsRunSpace()) as NetworkRunSpace;
        if(runSpace == null)
            return;
        Nodes.LinkElement2 linkRunSpace = link.FindRunSpace(linkParent.Coordinator.currentRun.SiteObjectsRunSpace()) as Nodes.LinkElement2;
        if(linkRunSpace == null || !runSpace.LinksView.Contains(linkRunSpace))
            return;
        runSpace.RemoveLink(linkRunSpace);
    }
    /// <summary>
    /// Iterates the list from IsDescendantOfRoot, which for links type 1 is the parent's own
    /// RouteLinks list rather than a copy.
    /// </summary>
    public void ForEachLink(System.Action<Nodes.RouteLink> action) {
        this.IsDescendantOfRoot((Storage.ObjectDefinition) null).ForEach(action);
    }
    /// <summary>
    /// Returns an empty list for a reference type. For type 1 it returns the given definition's
    /// RouteLinks, falling back to this.Parent's. Otherwise it returns the rows' link objects,
    /// skipping rows whose value isn't a RouteLink.
    /// </summary>
    public System.Collections.Generic.List<Nodes.RouteLink> IsDescendantOfRoot(Storage.ObjectDefinition parentObjectDefinition = null) {
        if(this.LinksType().IsAReference())
            return new System.Collections.Generic.List<Nodes.RouteLink>();
        if(this.LinksType().GetStoredDouble() == 1d) {
            System.Collections.Generic.List<Nodes.RouteLink> allLinks = parentObjectDefinition != null ? parentObjectDefinition.RouteLinks : null;
            if(allLinks == null)
                allLinks = this.Parent.RouteLinks;
            return allLinks;
        }
        System.Collections.Generic.List<Nodes.RouteLink> linkDefinitionList = new System.Collections.Generic.List<Nodes.RouteLink>();
        foreach(Bindings.TableRow row in this.MemberLinks().Rows) {
            Nodes.RouteLink link = row[0].GetNativeObject() as Nodes.RouteLink;
            if(link != null)
                linkDefinitionList.Add(link);
        }
        // Distinct collapses repeated rows, so rows A, B, A give A, B.
        return System.Linq.Enumerable.ToList(System.Linq.Enumerable.Distinct(linkDefinitionList));
    }
    /// <summary>
    /// Type 1 counts every non-null link as linked. Otherwise row names are compared
    /// case-insensitively with link.Name, so a row "link1" matches a link named "Link1".
    /// </summary>
    public bool IsLinkedTo(Nodes.RouteLink link) {
        if(link == null || this.LinksType().IsAReference())
            return false;
        if(this.LinksType().GetStoredDouble() == 1d)
            return true;
        foreach(Bindings.TableRow row in this.MemberLinks().Rows) {
            if(ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(row[0].StringValue, link.Name))
                return true;
        }
        return false;
    }
    /// <summary>
    /// Collects the matching rows first, then removes them, so Rows is not modified while being
    /// enumerated. Matching is by object reference.
    /// </summary>
    private void RemoveMemberLinkRows(Nodes.RouteLink link) {
        System.Collections.Generic.List<Bindings.TableRow> rowList = new System.Collections.Generic.List<Bindings.TableRow>();
        foreach(Bindings.TableRow row in this.MemberLinks().Rows) {
            if((row[0].GetNativeObject() as Nodes.RouteLink) == link)
                rowList.Add(row);
        }
        foreach(Bindings.TableRow row in rowList)
            this.MemberLinks().RemoveRow(row);
    }
    /// <summary>
    /// Only a type-0 network unlinks its members here. The links are gathered into a separate list
    /// first, because each HandleLinkRemoved call deletes member rows.
    /// </summary>
    public override void DestroyInstance() {
        if(this.LinksType().GetStoredDouble() == 0d) {
            System.Collections.Generic.List<Nodes.RouteLink> linkDefinitionList = new System.Collections.Generic.List<Nodes.RouteLink>();
            this.ForEachLink(item => linkDefinitionList.Add(item));
            foreach(Nodes.RouteLink link in linkDefinitionList)
                this.HandleLinkRemoved(link);
        }
        base.DestroyInstance();
    }
    /// <summary>
    /// Detaches from the parent's element list and unlinks the members. The returned list is the
    /// state NotifyRestored accepts; it stays empty unless the links type is 0.
    /// </summary>
    public override object NotifyRemoving() {
        this.Parent?.Elements.Remove(this);
        System.Collections.Generic.List<Nodes.RouteLink> linkDefinitionList = new System.Collections.Generic.List<Nodes.RouteLink>();
        if(this.LinksType().GetStoredDouble() == 0d) {
            this.ForEachLink(item => linkDefinitionList.Add(item));
            foreach(Nodes.RouteLink link in linkDefinitionList)
                this.HandleLinkRemoved(link);
        }
        return linkDefinitionList;
    }
    /// <summary>
    /// Re-adds each saved link through HandleLinkAdded, but only for type 0 and only when the state
    /// is that list.
    /// </summary>
    public override void NotifyRestored(object state) {
        if(this.LinksType().GetStoredDouble() != 0d || !(state is System.Collections.Generic.List<Nodes.RouteLink> linkDefinitionList))
            return;
        foreach(Nodes.RouteLink link in linkDefinitionList)
            this.HandleLinkAdded(link);
    }
    public override int IconIndex {
        get {
            return 5;
        }
    }
    /// <summary>
    /// Removal runs before addition, so the old link's row is dropped before the new link is
    /// checked against the member list.
    /// </summary>
    internal void ReplaceLink(Nodes.RouteLink oldLink, Nodes.RouteLink newLink) {
        this.HandleLinkRemoved(oldLink);
        this.HandleLinkAdded(newLink);
    }
    /// <summary>
    /// When the base reader doesn't consume the element, this reads a Links element whose LinkRef
    /// children carry a Name attribute. Empty names are skipped, and found links join through
    /// HandleLinkAdded.
    /// </summary>
    protected override bool ReadBodyFromXml(System.Xml.XmlReader reader, Xml.XmlReadContext context) {
        if(base.ReadBodyFromXml(reader, context))
            return true;
        return global::Xml.XmlFormatter.ReadSimpleElement(reader, "Links", null, linksReader =>
            global::Xml.XmlFormatter.ReadSimpleElement(reader, "LinkRef", linkRefReader => {
                string linkName = linkRefReader.GetAttribute("Name");
                if(string.IsNullOrEmpty(linkName))
                    return;
                Nodes.RouteLink link = this.Parent.FindNodeByName(linkName);
                if(link != null) {
                    this.HandleLinkAdded(link);
                    return;
                }
                // A name that can't be resolved yet is registered with the read context as a
                // pending reference for this network.
                context.AddPendingLinkReference(linkName, this);
            }, null));
    }

    /// <summary>
    /// Lazily creates a single LinkCollection bound to this element.
    /// </summary>
    public GalteZa.INetworkLinks Links {
        get {
            return this.links ?? (this.links = new LinkCollection(this));
        }
    }
    /// <summary>
    /// For files older than 245, any AutoUpdate value other than "False" switches the graph type to
    /// Dynamic. This runs before the base upgrade.
    /// </summary>
    public override void DoVersionUpgrade(Xml.XmlReadContext context) {
        if(context.GetFileVersion() < 245 && this.AutoUpdate().StringValue != Dorvetec.DorvetecEnums.BooleanType.False.ToString())
            this.ShortestPathsGraphType().StringValue = Dorvetec.DorvetecEnums.NetworkShortestPathsGraphType.Dynamic.ToString();
        base.DoVersionUpgrade(context);
    }

    /// <summary>
    /// Live collection view with no storage of its own. Every member recomputes from the owner's
    /// IsDescendantOfRoot, and edits go through HandleLinkAdded or HandleLinkRemoved.
    /// </summary>
    private class LinkCollection : GalteZa.INetworkLinks, System.Collections.Generic.ICollection<GalteZa.ILinkObject>, System.Collections.Generic.IEnumerable<GalteZa.ILinkObject>, System.Collections.IEnumerable {
        internal LinkCollection(NetworkElement owner) {
            this.owner = owner;
        }
        /// <summary>
        /// Null items throw ArgumentNullException, and non-RouteLink items throw ArgumentException.
        /// A locked parent throws NotSupportedException before anything changes.
        /// </summary>
        public void Add(GalteZa.ILinkObject item) {
            if(item == null)
                throw new System.ArgumentNullException("item");
            if(!(item is Nodes.RouteLink link))
                throw new System.ArgumentException("item");
            if(this.owner.Parent.IsLocked())
                throw new System.NotSupportedException();
            this.owner.HandleLinkAdded(link);
        }
        /// <summary>
        /// ToList takes a snapshot, so removals can proceed while iterating. For links type 1 the
        /// source would otherwise be the parent's own RouteLinks list.
        /// </summary>
        public void Clear() {
            if(this.owner.Parent.IsLocked())
                throw new System.NotSupportedException();
            foreach(Nodes.RouteLink link in System.Linq.Enumerable.ToList<Nodes.RouteLink>(this.owner.IsDescendantOfRoot(null)))
                this.owner.HandleLinkRemoved(link);
        }
        /// <summary>
        /// Uses the same argument checks as Add, then searches the freshly built link list.
        /// </summary>
        public bool Contains(GalteZa.ILinkObject item) {
            if(item == null)
                throw new System.ArgumentNullException("item");
            if(!(item is Nodes.RouteLink link))
                throw new System.ArgumentException("item");
            return this.owner.IsDescendantOfRoot(null).Contains(link);
        }
        /// <summary>
        /// Converts the current link list to ILinkObject before copying, so the array receives the
        /// same order IsDescendantOfRoot produces.
        /// </summary>
        public void CopyTo(GalteZa.ILinkObject[] array, int arrayIndex) {
            this.owner.IsDescendantOfRoot(null).ConvertAll<GalteZa.ILinkObject>(link => link).CopyTo(array, arrayIndex);
        }
        /// <summary>
        /// The list is rebuilt on each read, so the count reflects the current rows or parent
        /// links.
        /// </summary>
        public int Count {
            get {
                return this.owner.IsDescendantOfRoot(null).Count;
            }
        }
        /// <summary>
        /// Tracks the parent's lock state, which is the same condition that makes Add, Clear and
        /// Remove throw.
        /// </summary>
        public bool IsReadOnly {
            get {
                return this.owner.Parent.IsLocked();
            }
        }
        /// <summary>
        /// Returns false without changes when the link isn't currently a member, and true after
        /// calling HandleLinkRemoved.
        /// </summary>
        public bool Remove(GalteZa.ILinkObject item) {
            if(item == null)
                throw new System.ArgumentNullException("item");
            if(!(item is Nodes.RouteLink link))
                throw new System.ArgumentException("item");
            if(this.owner.Parent.IsLocked())
                throw new System.NotSupportedException();
            if(!this.owner.IsDescendantOfRoot(null).Contains(link))
                return false;
            this.owner.HandleLinkRemoved(link);
            return true;
        }
        public System.Collections.Generic.IEnumerator<GalteZa.ILinkObject> GetEnumerator() {
            return ((System.Collections.Generic.IEnumerable<GalteZa.ILinkObject>) this.owner.IsDescendantOfRoot(null)).GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return ((System.Collections.Generic.IEnumerable<GalteZa.ILinkObject>) this).GetEnumerator();
        }
        private readonly NetworkElement owner;
    }
}
