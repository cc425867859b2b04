/*
 * Wraps a FixedObjectInstance so it can be used through the GalteZa object interfaces. Location,
 * size, yaw, names and properties are forwarded to the target. The adapter is also the target's
 * node collection: Nodes returns this, and Count, both indexers and both enumerators read
 * target.NodeInstances on each call instead of keeping their own copy. Callers therefore see the
 * node list as it is at the moment of the call.
 */
using System;
using System.Collections.Generic;
using GalteZa;
using GalteZa.Extensions;

namespace App.Collections {
internal class FacilityObjectAdapter : global::GalteZa.IFixedObject, global::GalteZa.IIntelligentObject, global::GalteZa.IElementObject, global::GalteZa.IPropertyObject, global::GalteZa.INodeObjects, global::GalteZa.INamedDorvetecCollection<global::GalteZa.INodeObject>, global::GalteZa.IDorvetecCollection<global::GalteZa.INodeObject>, global::System.Collections.Generic.IEnumerable<global::GalteZa.INodeObject>, global::System.Collections.IEnumerable {
private global::Textures.FixedObjectInstance target;
public FacilityObjectAdapter(global::Textures.FixedObjectInstance target) {
this.target = target;
}
public global::Textures.FixedObjectInstance GetTarget() {
return this.target;
}
public global::GalteZa.INodeObjects Nodes {
get { return this; }
}
public global::GalteZa.FacilityLocation Location {
get {
return this.target.Location;
}
set {
this.target.Location = value;
}
}
public global::GalteZa.FacilitySize Size {
get {
return this.target.Size;
}
set {
this.target.SetSize(value, true);
}
}
public double Yaw {
get {
return this.target.Yaw;
}
set {
// Yaw is assigned through the target's property, which also raises its change notice.
this.target.Yaw = value;
}
}
public string TypeName {
get { return this.target.TypeName; }
}
public string ObjectName {
get { return this.target.ObjectName; }
set { this.target.ObjectName = value; }
}
public global::GalteZa.IProperties Properties {
get { return this.target.PropertyValues; }
}
global::GalteZa.INodeObject global::GalteZa.INamedDorvetecCollection<global::GalteZa.INodeObject>.this[string name] {
get {
if (name == null)
{
throw new global::System.ArgumentNullException("name");
}
else if (name.Length == 0)
{
throw new global::System.ArgumentException(global::Xml.NameValidator.EmptyNameMessage, "name");
}
else
{
// A null name throws ArgumentNullException and an empty name throws ArgumentException before any
// search runs. Otherwise Find returns the node whose name matches under IsSameIgnoreCaseAlt.
return this.target.NodeInstances.Find((global::Nodes.FacilityNode node) => global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(node.Name, name));
}
}
}
public int Count {
get { return this.target.NodeInstances.Count; }
}
/// <summary>
/// The index goes straight to NodeInstances, so out-of-range handling is whatever that list does.
/// </summary>
public global::GalteZa.INodeObject this[int index] {
get { return this.target.NodeInstances[index]; }
}
public global::System.Collections.Generic.IEnumerator<global::GalteZa.INodeObject> GetEnumerator() {
// Each FacilityNode is handed out as an INodeObject through a casting enumerator over the live
// node list, with no copy made.
return new global::Expressions2.CastingEnumerator<global::Nodes.FacilityNode, GalteZa.INodeObject>(this.target.NodeInstances);
}
global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator() {
return new global::Expressions2.CastingEnumerator<global::Nodes.FacilityNode, GalteZa.INodeObject>(this.target.NodeInstances);
}
}
}
