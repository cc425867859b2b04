/*
 * Records a decoration placed on one surface of a part that is reached through a chain of nested
 * display parts, and saves it to XML and reads it back. WriteXml encodes the chain as a
 * comma-separated list of indexes. Each index is looked up in the item list of the context reached
 * so far, and marker codes and repeat-part indexes are inserted where the walk leaves a data
 * source or enters a polyline's repeat part. ReadXml parses that list at once but leaves turning
 * it back into parts to a post-read action, because the parts it points at may not be read yet.
 * The decoration it hands out shares the list that ResolvePath fills later.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using App.Geometry;
using App.Tools;
using Storage;
using Textures;
using Visuals;
using Xml;

namespace Decorations
{
    /// <summary>
    /// A value type, but every copy refers to the same subparts list instance, so filling or
    /// clearing that list after reading shows through all copies.
    /// </summary>
    internal struct SurfacePathDecoration
    {
        /// <summary>
        /// Chain of parts from the outermost context down to the decorated one; null in Empty.
        /// </summary>
        public List<IDisplayContainer> subparts;

        /// <summary>
        /// Index of the decorated surface; -1 is the Empty value.
        /// </summary>
        public int surfaceId;

        public MaterialBase nestedDecoration;

        /// <summary>
        /// Written as DynamicPath only when true, so a missing attribute reads back as false.
        /// </summary>
        public bool dynamicPath;

        private const string ElementName = "Decoration";

        /// <summary>
        /// Marker written before an index found in the object definition's primary (network view)
        /// item list, right after a data source part.
        /// </summary>
        public const int ObjectLevelCode = 100;

        /// <summary>
        /// Marker written before an index found instead in the definition's secondary (external
        /// info provider) item list.
        /// </summary>
        public const int ModelLevelCode = 200;

        /// <summary>
        /// Sentinel tested by IsEmpty; dynamicPath keeps its default false and is not part of that
        /// test.
        /// </summary>
        public static readonly SurfacePathDecoration Empty = new SurfacePathDecoration
        {
            nestedDecoration = null,
            subparts = null,
            surfaceId = -1
        };

        public bool IsEmpty()
        {
            return nestedDecoration == null && subparts == null && surfaceId == -1;
        }

        /// <summary>
        /// Compares the surface id first, then the parts in order by reference. A null or empty
        /// list and a list of more than one part never match each other. When subpartList is null
        /// only those two checks apply, so a null argument matches a stored path of zero or one
        /// part.
        /// </summary>
        public bool Matches(IList<IDisplayContainer> subpartList, int otherSurfaceId)
        {
            if (otherSurfaceId != surfaceId)
            {
                return false;
            }

            if ((subpartList == null || subpartList.Count == 0) && subparts is { Count: > 1 } || subpartList is { Count: > 1 } && (subparts == null || subparts.Count == 0))
            {
                return false;
            }

            if (subpartList != null)
            {
                // A null stored list counts as zero parts here, so an empty argument matches a
                // null stored list.
                if (subpartList.Count != (subparts != null ? subparts.Count : 0))
                {
                    return false;
                }

                for (int i = 0; i < subpartList.Count; i++)
                {
                    if (subparts != null && subpartList[i] != subparts[i])
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Example: for parts [symbol, polyline, shape], the symbol is item 3 of displayContext,
        /// the polyline is item 0 of the symbol's context, and the shape is item 2 of the
        /// polyline's repeat part 1, so SurfacePath is "3,0,1,2". SurfaceId is written even when
        /// there is no path.
        /// </summary>
        public void WriteXml(XmlWriter y, SymbolExportWriter z, ChangeTracker displayContext)
        {
            y.WriteStartElement(ElementName);
            if (subparts != null && subparts.Count > 0)
            {
                List<int> list = new List<int>();
                ChangeTracker currentContext = displayContext;
                DataSourceInfo previousDataSource = null;
                for (int index = 0; index < subparts.Count; index++)
                {
                    IDisplayContainer part = subparts[index];
                    // With neither a context nor a preceding data source to search, no entry is
                    // written for this part, so the saved path can be shorter than the part list.
                    if (currentContext != null || previousDataSource != null)
                    {
                        int position = -1;
                        if (currentContext != null)
                        {
                            position = currentContext.Items().IndexOf(part);
                        }

                        // Fallback after a data source: search its object definition's primary
                        // item list, then the secondary one, and write the matching marker before
                        // the index.
                        if (position == -1 && previousDataSource != null)
                        {
                            ObjectDefinition objectDefinition = previousDataSource.ObjectInstance.definition as ObjectDefinition;
                            NetworkModelView networkView = objectDefinition.GetPrimaryContext() as NetworkModelView;
                            ExternalInfoProvider externalProvider = objectDefinition.GetSecondaryContext() as ExternalInfoProvider;
                            if (networkView != null)
                            {
                                position = networkView.Items().IndexOf(part);
                            }

                            if (position != -1)
                            {
                                list.Add(ObjectLevelCode);
                            }
                            else if (externalProvider != null)
                            {
                                position = externalProvider.Items().IndexOf(part);
                                if (position != -1)
                                {
                                    list.Add(ModelLevelCode);
                                }
                            }
                        }

                        // The index is written even when it is -1 (not found); ResolvePath rejects
                        // a negative index and clears the whole path.
                        list.Add(position);
                        // A symbol switches the search context to its own display context for the
                        // next part.
                        if (part is SymbolInstance symbolInstance)
                        {
                            currentContext = symbolInstance.Symbol.GetDisplayContext();
                        }
                        else if (part is PolylineDisplay polyline && index + 1 < subparts.Count)
                        {
                            // A polyline followed by another part records which repeat part holds
                            // that next part, and the next part is then searched in that content;
                            // if no repeat part holds it, nothing is added and the context stays
                            // as it was.
                            for (int partIndex = 0; partIndex < polyline.Decorator.GetRepeatParts().Count; partIndex++)
                            {
                                App.Tools.PathDecorator.RepeatPart repeatPart = polyline.Decorator.GetRepeatParts()[partIndex];
                                if (repeatPart.GetContent().Items().Contains(subparts[index + 1]))
                                {
                                    list.Add(partIndex);
                                    currentContext = repeatPart.GetContent();
                                    break;
                                }
                            }
                        }
                    }

                    // Any part that is not a data source resets this to null, so the fallback
                    // applies only to the part right after a data source.
                    previousDataSource = part as DataSourceInfo;
                }

                if (list.Count > 0)
                {
                    // Invariant culture gives the same digits on every locale; an empty list
                    // writes no attribute at all.
                    XmlFormatter.WriteAttribute(y, "SurfacePath", string.Join(",", list.ConvertAll((int i) => i.ToString(CultureInfo.InvariantCulture))));
                }
            }

            XmlFormatter.WriteAttribute(y, "SurfaceId", surfaceId.ToString(CultureInfo.InvariantCulture));
            XmlFormatter.WriteBoolAttributeIfTrue(y, "DynamicPath", dynamicPath);
            if (nestedDecoration != null)
            {
                nestedDecoration.WriteReference(y, z);
            }

            y.WriteEndElement();
        }

        /// <summary>
        /// Turns a saved path back into parts once the whole drawing is read; the reverse of the
        /// walk in WriteXml. A marker code (after a data source) takes the next index from the
        /// object-level or model-level part list; a polyline followed by more parts is followed by
        /// the index of its repeat part, which becomes the context. A part that cannot be found
        /// leaves the path empty, so the decoration is not put on the wrong part.
        /// </summary>
        private static void ResolvePath(List<int> path, List<IDisplayContainer> parts, Func<ChangeTracker> getDisplayContext)
        {
            ChangeTracker currentContext = getDisplayContext?.Invoke();
            DataSourceInfo previousDataSource = null;
            int index = 0;
            while (index < path.Count)
            {
                int code = path[index++];
                IList<IDisplayContainer> items = currentContext?.Items();
                // A code counts as a marker only when the previous part was a data source and
                // another entry follows; otherwise 100 or 200 is read as a plain index.
                if (previousDataSource != null && (code == ObjectLevelCode || code == ModelLevelCode) && index < path.Count)
                {
                    ObjectDefinition objectDefinition = previousDataSource.ObjectInstance?.definition as ObjectDefinition;
                    items = code == ObjectLevelCode
                        ? (objectDefinition?.GetPrimaryContext() as NetworkModelView)?.Items()
                        : (objectDefinition?.GetSecondaryContext() as ExternalInfoProvider)?.Items();
                    code = path[index++];
                }

                if (items == null || code < 0 || code >= items.Count)
                {
                    parts.Clear();
                    return;
                }

                IDisplayContainer part = items[code];
                parts.Add(part);
                if (part is SymbolInstance symbolInstance)
                {
                    currentContext = symbolInstance.Symbol.GetDisplayContext();
                }
                else if (part is PolylineDisplay polyline && index < path.Count)
                {
                    // Takes the repeat-part index that WriteXml put after a polyline; a polyline
                    // at the end of the path has none.
                    int partIndex = path[index++];
                    if (partIndex < 0 || partIndex >= polyline.Decorator.GetRepeatParts().Count)
                    {
                        parts.Clear();
                        return;
                    }

                    currentContext = polyline.Decorator.GetRepeatParts()[partIndex].GetContent();
                }

                previousDataSource = part as DataSourceInfo;
            }
        }

        /// <summary>
        /// Returns whether the element was read, and calls aa only then. The attribute callback and
        /// the child-element callback, which reads the nested material reference, fill locals
        /// captured by the delegates before the struct is built.
        /// </summary>
        public static bool ReadXml(XmlReader y, XmlReadContext z, Func<ChangeTracker> getDisplayContext, Action<SurfacePathDecoration> aa)
        {
            List<IDisplayContainer> list = new List<IDisplayContainer>();
            // Stays 0, not -1, when SurfaceId is absent or is not a number.
            int readSurfaceId = 0;
            MaterialBase readDecoration = null;
            bool readDynamic = false;
            bool flag = XmlFormatter.ReadSimpleElement(y, ElementName, delegate(XmlReader y2)
            {
                string attribute = y2.GetAttribute("SurfacePath");
                if (!string.IsNullOrEmpty(attribute))
                {
                    string[] array = attribute.Split(',');
                    List<int> list2 = new List<int>();
                    string[] array2 = array;
                    foreach (string s in array2)
                    {
                        int result = 0;
                        // A piece that fails to parse is stored as 0, which then resolves to the
                        // first item of its context.
                        int.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out result);
                        list2.Add(result);
                    }

                    // The same list goes into the decoration passed to aa below, so its subparts
                    // stay empty until z runs its post-read actions.
                    z.AddPostReadAction(() => ResolvePath(list2, list, getDisplayContext));
                }

                string attribute2 = y2.GetAttribute("SurfaceId");
                if (!string.IsNullOrEmpty(attribute2))
                {
                    int result2 = 0;
                    if (int.TryParse(attribute2, NumberStyles.Any, CultureInfo.InvariantCulture, out result2))
                    {
                        readSurfaceId = result2;
                    }
                }

                XmlFormatter.ReadBoolAttribute(y2, "DynamicPath", delegate(bool m)
                {
                    readDynamic = m;
                });
            }, (XmlReader reader) => MaterialBase.ReadReference(reader, z, delegate(MaterialBase m)
            {
                readDecoration = m;
            }));
            if (flag)
            {
                aa(new SurfacePathDecoration
                {
                    nestedDecoration = readDecoration,
                    subparts = list,
                    surfaceId = readSurfaceId,
                    dynamicPath = readDynamic
                });
            }

            return flag;
        }
    }
}
