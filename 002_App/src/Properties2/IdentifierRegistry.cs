/*
 * Tracks which objects use which names, keyed by trimmed name with case ignored, so that duplicate
 * and reserved names can be reported. Add, Remove and Move keep one NameBucket per name holding
 * every object registered under it, and each changed bucket is written back because it is a
 * struct. IsValidIdentifier and GetConflictMessage judge a name against the registered names and
 * the reserved-word list, and MakeUnique derives a free name. Names and NamesContaining report
 * names held by more than one object. The dictionary is created lazily and emptied by Clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Properties2
{
	/// <summary>
	/// A way to find all the identifiers and handling conflicts.
	/// </summary>
	class IdentifierRegistry : Xml.INameValidator
    {
	    /// <summary>
	    /// Words IsReservedId rejects as names; it scans them in order through
	    /// StringExtensions.IsSameIgnoreCase, and both IsValidIdentifier and GetConflictMessage
	    /// consult it.
	    /// </summary>
	    private static readonly string[] ReservedWordsInExpressions = new[]
	                                                                 {
	                                                                     "Function",
	                                                                     "List",
	                                                                     "Enum",
	                                                                     "Math",
	                                                                     "Random",
	                                                                     "Run",
	                                                                     "DateTime",
	                                                                     "String",
	                                                                     "Color",
	                                                                     "LocationAt",
	                                                                     "Token",
	                                                                     "Agent",
	                                                                     "Entity",
	                                                                     "Transporter",
	                                                                     "Fixed",
	                                                                     "Node",
	                                                                     "Link",
	                                                                     "Global",
	                                                                     "null",
	                                                                     "Nothing",
	                                                                     "ParentObject",
	                                                                     "True",
	                                                                     "False",
	                                                                     "Infinity",
	                                                                     "My",
	                                                                     "Is",
	                                                                     "Foreign",
	                                                                     "Candidate",
	                                                                     "Owner",
	                                                                     "Object"
	                                                                 };

        /// <summary>
        /// Stays null until the AllIdentifiers property first creates it, so reach it only through
        /// that property.
        /// </summary>
        Dictionary<string, NameBucket> allIdentifiers;

        public void Add(string identifier, object o)
        {
            // Trimming and turning null into an empty key, with a dictionary that ignores case,
            // puts " Pump" and "pump" in one bucket; Remove normalizes the same way so its keys
            // match.
            identifier = identifier?.Trim() ?? string.Empty;
            NameBucket id;
            if (this.AllIdentifiers.TryGetValue(identifier, out id))
            {
                id.Add(o);
            }
            else
            {
                id = new NameBucket();
                id.Add(o);
            }
            // TryGetValue hands back a copy of the struct, so without storing it again a change to
            // its first slot would be lost; objects added to its list survive either way, as the
            // list is shared by reference.
            this.AllIdentifiers[identifier] = id;
        }

        public void Remove(string identifier, object theItem)
        {
            identifier = identifier?.Trim() ?? string.Empty;
            NameBucket id;
            if (this.AllIdentifiers.TryGetValue(identifier, out id))
            {
                id.Remove(theItem);
                // An emptied bucket has its key removed so the name counts as free again in
                // IsValidIdentifier and MakeUnique; otherwise the changed copy is written back as
                // in Add.
                if (id.IsEmpty())
                {
                    this.AllIdentifiers.Remove(identifier);
                }
                else
                {
                    this.AllIdentifiers[identifier] = id;
                }
            }
        }

	    internal void Move(string oldName, string newName, object o)
	    {
            // Removing before adding matters when both names give the same key: Add first would
            // skip the object as already present and Remove would then drop it from the name
            // entirely.
            this.Remove(oldName?.Trim(), o);
            this.Add(newName?.Trim(), o);
        }

	    internal IEnumerable<object> ValuesFor(string identifier)
        {
            // A null name returns an empty sequence instead of reaching the dictionary, which
            // throws on a null key; the bucket's sequence is lazy and reads its list only when
            // enumerated.
            if (identifier != null)
            {
                if (this.AllIdentifiers.TryGetValue(identifier.Trim() ?? string.Empty, out NameBucket id))
                {
                    return id.GetValues();
                }
            }
            return Enumerable.Empty<object>();
        }

	    public void Clear()
	    {
            this.AllIdentifiers.Clear();
        }

	    Dictionary<string, NameBucket> AllIdentifiers 
        { 
            get
            {
                if (allIdentifiers == null)
                {
                    allIdentifiers = new Dictionary<string, NameBucket>(StringComparer.OrdinalIgnoreCase);
                }
                return allIdentifiers; 
            } 
        }

	    /// <summary>
	    /// Checks to see if the given string is a reserved word.
	    /// </summary>
	    /// <param name="identifier"></param>
	    /// <returns>if the string is a reserved word.</returns>
	    bool IsReservedId(string identifier)
	    {
	        foreach (string s in IdentifierRegistry.ReservedWordsInExpressions)
	        {
	            if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(identifier, s))
	            {
	                return true;
	            }
	        }

	        return false;
	    }

	    /// <summary>
	    /// Label for an object: the grid class name for an IGridObject, else the descriptor's
	    /// ObjectType, else the runtime type's full name; a null owner reaches owner.GetType() and
	    /// throws.
	    /// </summary>
	    string GetObjectDisplayName(object owner)
        {
            string ownerTypeString;
            PropertyGrid2.IGridObject hgo = owner as PropertyGrid2.IGridObject;
            if (hgo != null)
            {
                ownerTypeString = hgo.GetGridObjectClassName();
            }
            else if (owner is Dorvetec.IItemDescriptor descriptor)
            {
                ownerTypeString = descriptor.ObjectType;
            }
            else
            {
                ownerTypeString = owner.GetType().ToString();
            }

            return ownerTypeString;
        }

	    /// <summary>
	    /// The name is looked up as given, not trimmed, though case is still ignored; a taken name
	    /// is reported with the first object's display name before the reserved-word test, so a
	    /// name that is both gets the already-used message. reason is written only when false is
	    /// returned.
	    /// </summary>
	    public bool IsValidIdentifier(string identifier, ref string reason)
	    {
            NameBucket foundItems;
            if (this.AllIdentifiers.TryGetValue(identifier, out foundItems))
	        {
                string s = this.GetObjectDisplayName(foundItems.GetFirst());
                reason = string.Format(Xml.NameValidator.NameAlreadyUsedFormat, identifier, s);
                return false;
	        }

            if (this.IsReservedId(identifier))
	        {
                reason = string.Format(Xml.NameValidator.ReservedWordFormat, identifier);
                return false;
	        }
            
            return true;
	    }

        /// <summary>
        /// Checks in the reverse order of IsValidIdentifier; an unknown name or one held by a
        /// single object returns null, and only a bucket with two or more objects gives the
        /// multiple-items message.
        /// </summary>
        public string GetConflictMessage(string identifier)
        {
            if (this.IsReservedId(identifier))
            {
                return string.Format(Xml.NameValidator.ReservedWordFormat, identifier);
            }

            NameBucket bucket;
            if (this.AllIdentifiers.TryGetValue(identifier, out bucket) && bucket.HasMore())
            {
                return Localization.ResourceStrings.ErrorMultipleItemsWithSameName();
            }

            return null;
	    }

	    public string GetUniqueName(string proposedName)
        {
            return this.MakeUnique(proposedName, true);
        }

        /// <summary>
        /// Only when incrementNameString is false and the name is free does it come back unchanged;
        /// otherwise NameValidator.GetUniqueName decides, probing candidates with the
        /// case-insensitive ContainsKey. GetUniqueName always takes that second path.
        /// </summary>
        public string MakeUnique(string proposedName, bool incrementNameString)
        {
            if (!incrementNameString && !this.AllIdentifiers.ContainsKey(proposedName))
            {
                return proposedName;
            }
            return Xml.NameValidator.GetUniqueName(proposedName, this.AllIdentifiers.ContainsKey);
        }


	    /// <summary>
	    /// One line per shared name, first object before the rest: for key "X" with first=P and
	    /// others=[Q, R] it yields " - {P} 'X' has same name as {Q} 'X', {R} 'X'", each brace being
	    /// GetObjectDisplayName. Changing the registry during enumeration makes the dictionary
	    /// enumerator throw.
	    /// </summary>
	    public IEnumerable<string> Names()
        {
            foreach (var kvp in this.AllIdentifiers)
            {
                NameBucket id = kvp.Value;
                if (id.HasMore())
                {
                    IEnumerable<object> allDupes = id.GetValues();
                    yield return string.Format(" - {0} '{1}' has same name as {2}", this.GetObjectDisplayName(allDupes.First()), kvp.Key, string.Join(", ", allDupes.Skip(1).Select(o => string.Format("{0} '{1}'", this.GetObjectDisplayName(o), kvp.Key))));
                }
            }
        }

        /// <summary>
        /// Yields only names where myObject shares its bucket with at least one other object;
        /// membership uses Enumerable.Contains with default equality.
        /// </summary>
        public IEnumerable<string> NamesContaining(object myObject) 
        {
            foreach (var kvp in this.AllIdentifiers)
            {
                NameBucket id = kvp.Value;
                if (id.HasMore() && id.GetValues().Contains(myObject))
                {
                    yield return kvp.Key;
                }
            }
        }

	    /// <summary>
	    /// Objects registered under one name: first plus an optional list of the rest. others is
	    /// kept null or non-empty, so HasMore means two or more objects and IsEmpty means none.
	    /// </summary>
	    struct NameBucket
	    {
            object first;
            List<object> others;

            public void Add(object i)
            {
                // Objects are compared by reference and one already present is ignored; a freshly
                // created list skips the Contains check because it is empty.
                if (first == null)
                {
                    first = i;
                }
                else if (first != i)
                {
                    if (others == null)
                    {
                        others = new List<object>();
                    }
                    else if (others.Contains(i))
                    {
                        return;
                    }
                    others.Add(i);
                }
            }

            public void Remove(object i)
            {
                if (first == i)
                {
                    if (others == null)
                    {
                        first = null;
                    }
                    else
                    {
                        // The last of others is promoted into first: first=A, others=[B, C],
                        // Remove(A) gives first=C, others=[B]; with a single other the list
                        // becomes null so HasMore turns false.
                        var index = others.Count - 1;
                        first = others[index];
                        if (index > 0)
                        {
                            others.RemoveAt(index);
                        }
                        else
                        {
                            others = null;
                        }
                    }
                }
                else if (others != null)
                {
                    // An object not in the bucket leaves it unchanged; a list emptied here goes
                    // back to null.
                    others.Remove(i);
                    if (others.Count == 0)
                    {
                        others = null;
                    }
                }
            }

            internal IEnumerable<object> GetValues()
            {
                if (first != null)
                {
                    yield return first;
                }
                if (others != null)
                {
                    foreach (var obj in others)
                    {
                        yield return obj;
                    }
                }
            }

            internal object GetFirst()
            {
                return first;
            }

            public bool IsEmpty()
            {
                return first == null;
            }

            internal bool HasMore()
            {
                return others != null;
            }
        }
    }
}
