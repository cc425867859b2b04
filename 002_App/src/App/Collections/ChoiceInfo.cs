/*
 * ChoiceInfo pairs a name and category with a rank, and TypeInfoHolder stores a system type and an
 * element definition behind getter and setter pairs.
 */
using System;
using Dorvetec;

namespace App.Collections {
internal struct ChoiceInfo {
public string name;
public string category;
public int rank;
/// <summary>
/// Empty marks no choice with null strings and rank -1, and FunctionInfo.Empty reuses it for its
/// choiceInfo field.
/// </summary>
public static readonly ChoiceInfo Empty = new ChoiceInfo { name = null, category = null, rank = -1 };
}
internal class TypeInfoHolder {
private Type systemType;
private global::Hosting.ElementDefinition dataType;
public Type GetSystemType() {
return this.systemType;
}
public void SetSystemType(Type type) {
this.systemType = type;
}
public global::Hosting.ElementDefinition GetDataType() {
return this.dataType;
}
public void SetDataType(global::Hosting.ElementDefinition definition) {
this.dataType = definition;
}
}
}
