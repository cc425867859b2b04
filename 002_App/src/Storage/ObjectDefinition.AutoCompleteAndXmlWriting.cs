/*
 * Supplies expression auto-completion for a model definition and writes that definition to a
 * project archive as XML. For auto-completion, names from the hierarchy helper are filtered by
 * prefix and split into plain function names and dotted groups. Those feed the choice list and
 * FindCompletionTarget, while GetAutoCompleteObject maps a typed identifier to a completion
 * provider through an ordered chain of lookups. For saving, WriteModelXml writes the definition's
 * header attributes and then calls WriteModelContent. WriteModelContent is routed either into an
 * encrypted archive entry or into a plain fragment file. It then emits each sub-collection in a
 * fixed order through the shared ItemsDocumentWriter, which also registers cross-references to
 * other definitions.
 */
using Bindings;
using Calendars;
using ComponentExtensions;
using Constraints;
using Definitions;
using Experimentation;
using Expressions2;
using LogExpressions;
using ModelElements;
using Nodes;
using Dorvetec;
using GalteZa;
using GalteZa.Extensions;
using Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using Xml;
using ElementDefinition = Hosting.ElementDefinition;
using StringExtensions = ComponentExtensions.StringExtensions;

namespace Storage {
    internal partial class ObjectDefinition : ElementDefinition, IModel, IElementObjects, INamedDorvetecCollection<IElementObject>, IDorvetecCollection<IElementObject>, IEnumerable<IElementObject>, System.Collections.IEnumerable, IMutableDorvetecCollection<IElementObject>, IFacility, IIntelligentObjects, INamedDorvetecCollection<IIntelligentObject>, IDorvetecCollection<IIntelligentObject>, IEnumerable<IIntelligentObject>, IExperiments, INamedDorvetecCollection<IExperiment>, IDorvetecCollection<IExperiment>, IEnumerable<IExperiment>, INamedMutableDorvetecCollection<IExperiment>, IMutableDorvetecCollection<IExperiment>, IRunSetup, IGenericQuery {
        /// <summary>
        /// Lists the function names of non-deprecated hierarchy entries; with a non-empty prefix,
        /// only names starting with it are kept and the prefix is stripped from them. The result is
        /// a lazy query, so each enumeration re-reads the hierarchy helper.
        /// </summary>
        private IEnumerable<String> GetExpressionNames(String ea) {
            var eb = new ExpressionNameFilter();
            eb.Prefix = ea;
            IEnumerable<String> ec = GetHierarchyHelper().Where(DelegateCache.Instance.IsNotDeprecated).Select(DelegateCache.Instance.GetFunctionName);
            if (!String.IsNullOrEmpty(eb.Prefix)) {
                ec = ec.Where(eb.StartsWithPrefix).Select(eb.RemovePrefix);
            }
            return ec;
        }

        /// <summary>
        /// Keeps the names that IsNotDotted accepts; these become the function choices in
        /// AddAutoCompleteChoices.
        /// </summary>
        private IEnumerable<String> GetVisibleNames(String ea) {
            return GetExpressionNames(ea).Where(DelegateCache.Instance.IsNotDotted);
        }

        /// <summary>
        /// Takes the names that IsDotted accepts, projects each through TrimAfterDot and drops
        /// duplicates, so several dotted names sharing one projection give one entry.
        /// </summary>
        private IEnumerable<String> GetDistinctNames(String ea) {
            return GetExpressionNames(ea).Where(DelegateCache.Instance.IsDotted).Select(DelegateCache.Instance.TrimAfterDot).Distinct();
        }

        /// <summary>
        /// Adds one Function choice per visible name, then one entry per distinct dotted group; a
        /// group whose name is already a visible function only marks that existing choice instead
        /// of adding a second one.
        /// </summary>
        private void AddAutoCompleteChoices(List<AutoCompleteChoice> ea) {
            IEnumerable<String> eb = GetVisibleNames(null);
            foreach (var ed in eb) {
                String ee = null;
                // The description stays null when no hierarchy entry has this name; the
                // null-conditional calls below then make the marked flag false.
                var ef = GetHierarchyHelper().FindByName(ed);
                if (ef != null) {
                    ee = ef.Description;
                }
                // Functions returning Any or an element reference are marked, since their result
                // can be followed by further members (see FindCompletionTarget).
                var eg = ef?.GetResultType() == ExpressionResultType.Any || ef?.GetResultType() == ExpressionResultType.ElementReference;
                // Function choices get priority 2, and each one is flagged as preferred.
                var el = new AutoCompleteChoice(ed, AutoCompleteChoiceType.Function, 2, ee, null);
                el.SetPreferred(true);
                el.SetMarked(eg);
                ea.Add(el);
            }
            foreach (var name in GetDistinctNames(null)) {
                var eh = new NameMatchFilter();
                eh.Pattern = name;
                // Enumerable.Contains uses the default string comparer, so this match is
                // case-sensitive; it re-runs the lazy query in eb on each loop pass.
                if (eb.Contains(eh.Pattern)) {
                    var ei = ea.Find(eh.MatchesPattern);
                    if (ei != null) {
                        ei.SetMarked(true);
                    }
                } else {
                    // A dotted group with no function of the same name becomes a standalone
                    // Namespace choice, with priority -1 and an empty description.
                    var en = new AutoCompleteChoice(eh.Pattern, AutoCompleteChoiceType.Namespace, -1, "", null);
                    en.SetMarked(true);
                    ea.Add(en);
                }
            }
        }

        /// <summary>
        /// Builds up to two providers for an identifier: a group provider when it names a dotted
        /// group, and an element provider when it names a function returning Any or an element
        /// reference. Returns a composite of both, either one alone, or null.
        /// </summary>
        private IAutoCompleteProvider FindCompletionTarget(String ea, ObjectDefinition eb) {
            IAutoCompleteProvider ec = null;
            IAutoCompleteProvider ed = null;
            // The loop does not stop at a match, so when several group names compare equal, the
            // last one wins.
            foreach (var eh in GetDistinctNames(null)) {
                if (StringExtensions.IsSameIgnoreCaseAlt(ea, eh)) {
                    ec = new ModelAutoCompleteObject(this, eh);
                }
            }
            var ei = ea;
            // Call arguments are cut off before the lookup: for example "Foo(3)" gives IndexOf 3
            // and is looked up as "Foo".
            var ej = ei.IndexOf('(');
            if (ej != -1) {
                ei = ei.Substring(0, ej);
            }
            var ek = GetHierarchyHelper().FindByName(ei);
            if (ek != null) {
                if (ek.GetResultType() == ExpressionResultType.Any || ek.GetResultType() == ExpressionResultType.ElementReference) {
                    ed = new ElementAutoComplete(ek);
                }
            }
            if (ec != null && ed != null) {
                return new CompositeAutoCompleteProvider(new IAutoCompleteProvider[] { ec, ed });
            }
            if (ec != null) {
                return ec;
            }
            if (ed != null) {
                return ed;
            }
            return null;
        }

        /// <summary>
        /// Resolves an identifier to its completion provider, trying sources in a fixed order and
        /// returning the first match. Named model items are checked before the keyword providers,
        /// so a model object named "List" is returned ahead of the process helper further down.
        /// Identifiers matched by nothing fall through to FindCompletionTarget and finally to the
        /// base class.
        /// </summary>
        public override IAutoCompleteProvider GetAutoCompleteObject(String ea, AutoCompleteOptions eb, ObjectDefinition ec) {
            foreach (var ee in ModelObjects) {
                if (StringExtensions.IsSameIgnoreCaseAlt(ee.Name, ea)) {
                    return ee;
                }
            }
            foreach (var eh in FacilityNodes) {
                if (StringExtensions.IsSameIgnoreCaseAlt(eh.Name, ea)) {
                    return eh;
                }
            }
            // Matches on ExpressionIdentifier rather than Name, unlike the other collections here.
            foreach (var ek in CreateDisposableScope((Func<ObjectDefinition, bool>)null)) {
                if (StringExtensions.IsSameIgnoreCaseAlt(ek.ExpressionIdentifier, ea)) {
                    return ek;
                }
            }
            if (StringExtensions.IsSameIgnoreCase(ea, CandidateCompletion.Keyword)) {
                return new CandidateCompletion(this);
            }
            if (StringExtensions.IsSameIgnoreCase(ea, OwnerCompletion.Keyword)) {
                return new OwnerCompletion(this);
            }
            foreach (var em in Elements) {
                if (StringExtensions.IsSameIgnoreCaseAlt(em.Name, ea)) {
                    return em;
                }
            }
            foreach (var eo in Processes) {
                if (StringExtensions.IsSameIgnoreCaseAlt(eo.Name, ea)) {
                    return eo;
                }
            }
            foreach (var eq in GetScheduleHelper()) {
                if (StringExtensions.IsSameIgnoreCaseAlt(eq.Name, ea)) {
                    return eq;
                }
            }
            foreach (WorkSchedule es in getExperimentSetup().GetSchedules()) {
                if (StringExtensions.IsSameIgnoreCaseAlt(es.Name, ea)) {
                    return es;
                }
            }
            foreach (TableSchedule eu in getExperimentSetup().GetExceptions()) {
                if (StringExtensions.IsSameIgnoreCaseAlt(eu.Name, ea)) {
                    return eu;
                }
            }
            if (StringExtensions.IsSameIgnoreCase(TokenDefinition.DefaultTokenTypeName, ea)) {
                return TokenDefinition.GetDefinition(Context);
            }
            foreach (var ew in GetTokenDefinitions()) {
                if (StringExtensions.IsSameIgnoreCaseAlt(ew.Name, ea)) {
                    return ew;
                }
            }
            // A matched transfer point yields its NodeReference, not the transfer point itself.
            foreach (var ey in transferPointsList()) {
                if (StringExtensions.IsSameIgnoreCaseAlt(ey.InstanceName, ea)) {
                    return ey.NodeReference;
                }
            }
            if (StringExtensions.IsSameIgnoreCase("List", ea)) {
                return GetProcessHelper();
            }
            if (StringExtensions.IsSameIgnoreCase(EnumTypeCompletion.Instance.Keyword, ea)) {
                return EnumTypeCompletion.Instance;
            }
            if (StringExtensions.IsSameIgnoreCase(RandomDistributionAutoComplete.GetInstance().GetName(), ea)) {
                return RandomDistributionAutoComplete.GetInstance();
            }
            if (StringExtensions.IsSameIgnoreCase(MathCompletionProvider.GetInstance().Name(), ea)) {
                return MathCompletionProvider.GetInstance();
            }
            if (StringExtensions.IsSameIgnoreCase(RunCompletionProvider.GetInstance().Name(), ea)) {
                return RunCompletionProvider.GetInstance();
            }
            if (StringExtensions.IsSameIgnoreCase(StringCompletionProvider.GetInstance().Name(), ea)) {
                return StringCompletionProvider.GetInstance();
            }
            if (StringExtensions.IsSameIgnoreCase(DateTimeCompletionProvider.GetInstance().Name(), ea)) {
                return DateTimeCompletionProvider.GetInstance();
            }
            if (StringExtensions.IsSameIgnoreCase(LocationCompletion.Instance.Keyword, ea)) {
                return LocationCompletion.Instance;
            }
            if (StringExtensions.IsSameIgnoreCase(RequirementAutoComplete.Instance().Name(), ea)) {
                return RequirementAutoComplete.Instance();
            }
            if (StringExtensions.IsSameIgnoreCase(ColorCompletionProvider.GetName(), ea)) {
                return new ColorCompletionProvider(this);
            }
            if (StringExtensions.IsSameIgnoreCase(ParentObjectCompletion.Keyword, ea)) {
                return new ParentObjectCompletion();
            }
            var fa = FindCompletionTarget(ea, ec);
            if (fa != null) {
                return fa;
            }
            return base.GetAutoCompleteObject(ea, eb, ec);
        }

        /// <summary>
        /// Resource-related choices are offered only when the definition has resource logic
        /// enabled.
        /// </summary>
        public override bool CanShowResourceRelatedAutoCompleteChoices {
            get {
                return ResourceLogic;
            }
        }

        /// <summary>
        /// Workstation choices need resource logic, facility view support and at least one transfer
        /// point; SupportsFacilityView is false in this class, so only an override can make this
        /// true.
        /// </summary>
        public override bool CanShowWorkstationRelatedAutoCompleteChoices {
            get {
                return ResourceLogic && SupportsFacilityView && transferPointsList().Count > 0;
            }
        }

        /// <summary>
        /// The allocation queue and CurrentCapacity states follow the resource-logic switch,
        /// TraceFlag is never offered, and all other states use the base rule.
        /// </summary>
        public override bool CanShowStateAutoCompleteChoice(StateVariableDefinition state) {
            if (StringExtensions.IsSameIgnoreCaseAlt(state.Name, AllocationQueueName) || StringExtensions.IsSameIgnoreCaseAlt(state.Name, "CurrentCapacity")) {
                return CanShowResourceRelatedAutoCompleteChoices;
            }
            if (StringExtensions.IsSameIgnoreCaseAlt(state.Name, "TraceFlag")) {
                return false;
            }
            return base.CanShowStateAutoCompleteChoice(state);
        }

        public override AutoCompleteChoiceType AutoCompleteChoiceType {
            get {
                return AutoCompleteChoiceType.ObjectReference;
            }
        }

        public override ValueKind AutoCompleteChoiceIconIndex {
            get {
                return ValueKind.Value7;
            }
        }

        /// <summary>
        /// Returns false by default and ignores assignments here; derived classes override it to
        /// enable facility-view behaviour.
        /// </summary>
        public virtual bool SupportsFacilityView {
            get {
                return false;
            }
            set {
            }
        }

        /// <summary>
        /// Returns instanceCounter, which only IncrementNestingLevel raises, one step per call.
        /// </summary>
        public int GetNestingLevel() {
            return instanceCounter;
        }

        private void IncrementNestingLevel() {
            instanceCounter++;
        }

        /// <summary>
        /// Null input and route links are not writable, and neither is a facility node that has a
        /// parent object; everything else is.
        /// </summary>
        public bool IsWritableObject(IExportContext2 ela) {
            if (ela == null) {
                return false;
            }
            if (ela is RouteLink) {
                return false;
            }
            var elc = ela as FacilityNode;
            if (elc != null && elc.ParentObject != null) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The direct cast throws InvalidCastException for any non-null argument that is not a
        /// ModelElement. Foreign elements are rejected before the object rules are checked.
        /// </summary>
        public bool IsWritableElement(IExportContext2 ela) {
            if (IsForeignElement((ModelElement)ela)) {
                return false;
            }
            return IsWritableObject(ela);
        }

        public bool IsSavedInFutureVersion() {
            return isInitializedFlag;
        }

        private void SetSavedInFutureVersion(bool ea) {
            isInitializedFlag = ea;
        }

        protected virtual void WriteAttributesToXml(XmlWriter ea, ItemsDocumentWriter eb) {
        }

        /// <summary>
        /// Builds a new derivation object on each call, so the encryptor and the decryptor derive
        /// the same byte sequence from the same password and salt.
        /// </summary>
        private PasswordDeriveBytes CreateProtectionPasswordBytes() {
            var ec = new PasswordDeriveBytes("PROTECTION_PASSWORD_PLACEHOLDER", System.Text.Encoding.UTF8.GetBytes("SALT_PLACEHOLDER"));
            return ec;
        }

        private ICryptoTransform CreateProtectionEncryptor(SymmetricAlgorithm ea) {
            var ec = CreateProtectionPasswordBytes();
            // C# evaluates arguments left to right, so the first 16 derived bytes become the key
            // and the next 16 become the IV.
            return ea.CreateEncryptor(ec.GetBytes(16), ec.GetBytes(16));
        }

        private ICryptoTransform CreateProtectionDecryptor(SymmetricAlgorithm ea) {
            var ec = CreateProtectionPasswordBytes();
            return ea.CreateDecryptor(ec.GetBytes(16), ec.GetBytes(16));
        }

        /// <summary>
        /// Writes one definition element whose name is the object class followed by DefinitionTag.
        /// All attributes, including any added by WriteAttributesToXml overrides, must come before
        /// the first child element, because an XmlWriter cannot add attributes to an element once
        /// its content has started.
        /// </summary>
        internal void WriteModelXml(XmlWriter ea, ItemsDocumentWriter eb) {
            ea.WriteStartElement(string.Concat(MyObjectClass.ToString(), DefinitionTag));
            XmlFormatter.WriteAttribute(ea, "Name", Name);
            XmlFormatter.WriteAttribute(ea, "Id", GetModelId().ToString());
            XmlFormatter.WriteAttribute(ea, "Revision", GetNestingDepth().ToString());
            eb.WriteFileVersion(ea);
            XmlFormatter.WriteBoolAttributeIfTrue(ea, "WasSavedInFutureVersion", IsSavedInFutureVersion());
            if (GetLibraryVisibility() != default(Dorvetec.Containers.LibraryVisibility)) {
                XmlFormatter.WriteEnumAttribute(ea, "LibraryVisibility", GetLibraryVisibility());
            }
            if (GetComparisonMode() != default(Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode)) {
                XmlFormatter.WriteEnumAttribute(ea, "FloatingPointComparisonMode", GetComparisonMode());
            }
            // The tolerance attributes are written only when they differ from their defaults of
            // 1E-09 (relative) and 1E-12 (absolute); the same defaults are passed to the
            // formatter.
            if (GetPivotX() != 1E-09) {
                XmlFormatter.WriteDoubleAttribute(ea, "FloatingPointComparisonRelativeTolerance", GetPivotX(), 1E-09);
            }
            if (GetPivotY() != 1E-12) {
                XmlFormatter.WriteDoubleAttribute(ea, "FloatingPointComparisonAbsoluteTolerance", GetPivotY(), 1E-12);
            }
            // Written only when IsPublished is false, so when present this attribute always
            // carries false.
            if (!IsPublished()) {
                XmlFormatter.WriteBoolAttribute(ea, "UndoableTableImports", IsPublished());
            }
            // The revision is written only when it differs from -1.
            if (IsExported()) {
                XmlFormatter.WriteBoolAttributeIfTrue(ea, "AvailableForExpress", IsExported());
                XmlFormatter.WriteIntAttributeIfChanged(ea, "AvailableForExpressRevision", ResolveRevision(), -1);
            }
            // True when there is no parent facility or the parent is the root; otherwise the
            // parent definition is registered with the document writer and its returned name is
            // stored as BaseClass.
            var ec = ParentFacility == null || ParentFacility.IsRoot();
            if (!ec) {
                XmlFormatter.WriteAttribute(ea, "BaseClass", eb.RegisterDefinition(ParentFacility));
            }
            if (!String.IsNullOrEmpty(Author)) {
                XmlFormatter.WriteAttribute(ea, "Author", Author);
            }
            if (!String.IsNullOrEmpty(Description)) {
                XmlFormatter.WriteAttribute(ea, "Description", Description);
            }
            XmlFormatter.WriteDoubleAttribute(ea, "Version", Version, 0.0);
            // ResourceLogic is recorded only for definitions without a non-root base class.
            if (ResourceLogic && ec) {
                XmlFormatter.WriteAttribute(ea, "ResourceLogic", "True");
            }
            // Only the non-default state is stored, as the literal "False".
            if (!EnableAutomaticBoundTableLogExporting) {
                XmlFormatter.WriteAttribute(ea, "AutomaticallyExportBoundTableLog", "False");
            }
            if (getStartTime() != null) {
                XmlFormatter.WriteRoundTripDateTimeAttribute(ea, "CreationDateTime", getStartTime().Value);
            }
            WriteAttributesToXml(ea, eb);
            // The first child elements: the Keywords element holds GetDisplayName and the
            // Categories element holds GetDescription, each skipped when blank.
            if (!String.IsNullOrWhiteSpace(GetDisplayName())) {
                ea.WriteElementString("Keywords", GetDisplayName());
            }
            if (!String.IsNullOrWhiteSpace(GetDescription())) {
                ea.WriteElementString("Categories", GetDescription());
            }
            // When HasPendingName is true, the content goes into a separate encrypted archive
            // entry and the definition element holds only a FileRef to it; otherwise the content
            // is written as an ordinary fragment file.
            if (HasPendingName()) {
                ea.WriteStartElement("ProtectedContent");
                // Invariant culture keeps the numbers free of culture-specific formatting: Name
                // "Line", id 7, depth 3 give "Models\Line\Line.7.v3.protected".
                var ed = String.Format(System.Globalization.CultureInfo.InvariantCulture, "Models\\{0}\\{0}.{1}.v{2}.protected", Name, GetModelId(), GetNestingDepth());
                var ef = eb.Archive.CreateEntry(ed);
                if (ef != null) {
                    using (var eg = ef.OpenWriteStream()) {
                        if (eg != null) {
                            using (var ei = new RijndaelManaged()) {
                                using (var ek = CreateProtectionEncryptor(ei)) {
                                    using (var em = new CryptoStream(eg, ek, CryptoStreamMode.Write)) {
                                        using (var eo = new StreamWriter(em)) {
                                            // The using blocks close innermost first: the
                                            // XmlWriter flushes into the StreamWriter, and then
                                            // the CryptoStream writes its final block before the
                                            // archive stream closes.
                                            using (var eq = XmlWriter.Create(eo, XmlSettings.WriterSettings)) {
                                                eq.WriteStartElement("Fragment");
                                                WriteModelContent(eq, eb);
                                                eq.WriteEndElement();
                                            }
                                        }
                                    }
                                }
                            }
                            // The FileRef is written only after the encrypted entry is fully
                            // closed and only when a write stream was obtained; ProtectedContent
                            // is closed even when no entry was created.
                            ea.WriteStartElement("FileRef");
                            XmlFormatter.WriteAttribute(ea, "Name", ef.Name);
                            ea.WriteEndElement();
                        }
                    }
                }
                ea.WriteEndElement();
            } else {
                // An unprotected model's content goes to the fragment "Models\{Name}\{id}.xml".
                XmlFormatter.WriteFragmentEntry(ea, eb, $"Models\\{Name}\\{GetModelId()}.xml", (ek, el) => WriteModelContent(ek, el));
            }
            ea.WriteEndElement();
        }

        /// <summary>
        /// Runs UpdateAll with a collecting callback over the model, so every definition referenced
        /// anywhere in it is gathered by the ReferencedObjectCollector.
        /// </summary>
        private IEnumerable<ObjectDefinition> GetUsedObjects() {
            var ee = new ReferenceCollector();
            ee.Collector = new ReferencedObjectCollector(this);
            UpdateAll(ee.CollectReferences, ChangeHandlers.Branch, false, null, null, ChangeHandlerDefaults.Final);
            return ee.Collector.GetReferencedObjects();
        }

        /// <summary>
        /// Emits the model body in a fixed order; each helper writes its own section into the
        /// shared writer, and definitions referenced along the way are registered with eb.
        /// </summary>
        private void WriteModelContent(XmlWriter ea, ItemsDocumentWriter eb) {
            var ec = new ModelXmlWriter();
            ec.Writer = ea;
            ec.Model = this;
            // The protection challenge is stored inside the content, so for protected models it
            // lives in the encrypted entry.
            if (HasPendingName()) {
                ec.Writer.WriteStartElement("Protection");
                XmlFormatter.WriteAttribute(ec.Writer, "Challenge", protectionChallenge);
                ec.Writer.WriteEndElement();
            }
            if (!String.IsNullOrWhiteSpace(GetAuthorName())) {
                ec.Writer.WriteStartElement("ProtectedViews");
                ec.Writer.WriteString(GetAuthorName());
                ec.Writer.WriteEndElement();
            }
            if (Icon != null) {
                ec.Writer.WriteStartElement("Icon");
                XmlFormatter.WriteImageReferenceWithExtension(ec.Writer, eb, null, Icon, "Icons\\" + Name, ".png");
                ec.Writer.WriteEndElement();
            }
            GetQueryHelper().WriteInternalReferences(ec.Writer, eb);
            GetCurrencySettings().WriteXml(ec.Writer, eb);
            // The section is written when any flag differs from its usual value (imported,
            // validated and migrated true; locked and archived false). All four first flags are
            // then written, while the last appears only when true.
            if (!IsImported() || !IsValidated() || IsLocked() || !IsMigrated() || IsArchived()) {
                ec.Writer.WriteStartElement("Compatibility");
                XmlFormatter.WriteBoolAttribute(ec.Writer, "ParseElementFunctionsInExpressionsLast", IsImported());
                XmlFormatter.WriteBoolAttribute(ec.Writer, "ParseNonEntityAssociatedObjectForPropertyReference", IsValidated());
                XmlFormatter.WriteBoolAttribute(ec.Writer, "AllowInteractiveEntryOfNonStandardElementNames", IsLocked());
                XmlFormatter.WriteBoolAttribute(ec.Writer, "ParsePropertiesForObjectTypeForAutoCreatedObjectsFirst", IsMigrated());
                XmlFormatter.WriteBoolAttributeIfTrue(ec.Writer, "ParseParentObjectWithFallbackToExpressionParent", IsArchived());
                ec.Writer.WriteEndElement();
            }
            if (changeDescriptions != null && changeDescriptions.Count > 0) {
                ec.Writer.WriteStartElement(ChangeDescriptionsTag);
                changeDescriptions.ForEach(ec.WriteChangeDescription);
                ec.Writer.WriteEndElement();
            }
            if (deferredAssignments != null && deferredAssignments.Count > 0) {
                ec.Writer.WriteStartElement(ChangeStringReplacementsTag);
                deferredAssignments.ForEach(ec.WriteStringReplacement);
                ec.Writer.WriteEndElement();
            }
            GetProcessHelper().WriteXml(ec.Writer);
            GetRootPropertyGroup().WriteXml(ec.Writer, eb, null, false);
            GetStates().WriteXml(ec.Writer, eb);
            GetEvents().WriteXml(ec.Writer);
            GetHierarchyHelper().WriteXml(ec.Writer, eb);
            GetIndexHelper().WriteXml(ec.Writer, eb);
            GetHostHelper().WriteXml(ec.Writer, eb);
            GetConnectorHelper().WriteXml(ec.Writer, eb);
            GetCollectionHelper().WriteXml(ec.Writer, eb);
            GetPropertyBag().WriteXml(ec.Writer, eb);
            GetExportScripts().WriteXml(ec.Writer, eb);
            // Collected references and explicit selections both become UsedObject entries; only
            // the explicit ones carry ExplicitSelection="true".
            var ei = GetUsedObjects();
            if (ei != null || explicitlySelectedObjects.Count > 0) {
                ec.Writer.WriteStartElement(UsedObjectsTag);
                if (ei != null) {
                    foreach (var ej in ei) {
                        ec.Writer.WriteStartElement(UsedObjectTag);
                        XmlFormatter.WriteAttribute(ec.Writer, "Name", eb.RegisterDefinition(ej));
                        ec.Writer.WriteEndElement();
                    }
                }
                foreach (var ek in explicitlySelectedObjects) {
                    ec.Writer.WriteStartElement(UsedObjectTag);
                    XmlFormatter.WriteAttribute(ec.Writer, "Name", eb.RegisterDefinition(ek));
                    XmlFormatter.WriteBoolAttribute(ec.Writer, "ExplicitSelection", true);
                    ec.Writer.WriteEndElement();
                }
                ec.Writer.WriteEndElement();
            }
            if (Elements.Count > 0) {
                ec.Writer.WriteStartElement(ElementsTag);
                foreach (var el in Elements) {
                    // Auto-created elements are left out when the writer preserves external items
                    // and is published. Elements not owned by this definition are never written
                    // here.
                    if (eb.PreserveExternal && el.AutoCreated && eb.IsPublished) {
                        continue;
                    }
                    if (el.IsOwnedBy(this)) {
                        el.WriteElementXml(ec.Writer, eb);
                    }
                }
                ec.Writer.WriteEndElement();
            }
            GetScriptSteps().WriteXml(ec.Writer, eb);
            GetScriptHostSettings().WriteXml(ec.Writer, eb, this);
            if (Processes.Count > 0) {
                ec.Writer.WriteStartElement(ProcessesTag);
                XmlFormatter.WriteBoolAttributeIfTrue(ec.Writer, "EnableProcessReordering", IsInitialized());
                // Processes that have a begin step are ordered by their begin step index, and
                // their names are joined by commas, for example "Arrive,Serve". This attribute
                // must be written before any process fragment adds child content.
                var em = Processes.Where(DelegateCache.Instance.HasBeginStep).OrderBy(DelegateCache.Instance.GetBeginStepIndex).Select(DelegateCache.Instance.GetProcessName).AsEnumerable();
                if (em.Any()) {
                    ec.Writer.WriteAttributeString("Order", string.Join(",", em));
                }
                foreach (var eo in Processes) {
                    var eq = new ProcessXmlWriter();
                    eq.Owner = eo;
                    // With external items preserved, every process is skipped when the writer is
                    // deprecated, and auto-created processes are skipped when it is published.
                    // Each remaining owned process gets its own file under Processes.
                    if (eb.PreserveExternal && (eb.IsDeprecated || eb.IsPublished && eq.Owner.AutoCreated)) {
                        continue;
                    }
                    if (eq.Owner.IsOwnedBy(this)) {
                        XmlFormatter.WriteFragmentEntry(ec.Writer, eb, $"Models\\{Name}\\Processes\\{eq.Owner.Name}.xml", eq.WriteOwnerElement);
                    }
                }
                ec.Writer.WriteEndElement();
            }
            if (ModelObjects.Count > 0 || FacilityNodes.Count > 0) {
                ec.Writer.WriteStartElement(ObjectsTag);
                // Objects are written in three passes: model objects other than route links, then
                // facility nodes that have no parent object, then route links. The same
                // auto-created skip applies to each pass.
                foreach (var es in ModelObjects) {
                    if (eb.PreserveExternal && eb.IsExpanded && es.AutoCreated) {
                        continue;
                    }
                    if (es.IsOwnedBy(this) && !(es is RouteLink)) {
                        es.WriteInstanceXml(ec.Writer, eb);
                    }
                }
                foreach (var eu in FacilityNodes) {
                    if (eb.PreserveExternal && eb.IsExpanded && eu.AutoCreated) {
                        continue;
                    }
                    if (eu.IsOwnedBy(this) && eu.ParentObject == null) {
                        eu.WriteInstanceXml(ec.Writer, eb);
                    }
                }
                foreach (var ew in RouteLinks) {
                    if (eb.PreserveExternal && eb.IsExpanded && ew.AutoCreated) {
                        continue;
                    }
                    if (ew.IsOwnedBy(this) && ew != null) {
                        ew.WriteInstanceXml(ec.Writer, eb);
                    }
                }
                ec.Writer.WriteEndElement();
            }
            GetTokenDefinitions().WriteXml(ec.Writer, eb);
            // The External section is written when any of its four parts has content; the extra
            // information hook can force it on its own.
            if (transferPointsList().Count > 0 || AllTimesKnown() || HasRoutes() || eb.HasAdditionalInformationForExternal(ec.Writer, this)) {
                ec.Writer.WriteStartElement(ExternalTag);
                if (transferPointsList().Count > 0) {
                    ec.Writer.WriteStartElement(TransferPointsTag);
                    foreach (var ey in transferPointsList()) {
                        if (ey.IsOwnedBy(this)) {
                            ey.WriteElementXml(ec.Writer, eb);
                        }
                    }
                    ec.Writer.WriteEndElement();
                }
                if (AllTimesKnown()) {
                    ec.Writer.WriteStartElement(TransferPointOverridesTag);
                    // nodeTimes is index-aligned with transferPointsList: entry i overrides the
                    // location of transfer point i, and empty entries are skipped. With [empty,
                    // v], only the second point's name is written. nodeTimes must therefore not be
                    // longer than the transfer point list.
                    for (var ez = 0; ez < nodeTimes.Count; ez++) {
                        var fd = nodeTimes[ez];
                        if (fd.HasValue) {
                            ec.Writer.WriteStartElement(TransferPointOverrideTag);
                            XmlFormatter.WriteAttribute(ec.Writer, "Name", transferPointsList()[ez].InstanceName);
                            XmlFormatter.WriteVector3Attribute(ec.Writer, "Location", fd.Value);
                            ec.Writer.WriteEndElement();
                        }
                    }
                    ec.Writer.WriteEndElement();
                }
                if (HasRoutes()) {
                    ec.Writer.WriteStartElement(InitialValuesOverridesTag);
                    // Uses the same index alignment as the location overrides: a non-null entry i
                    // writes the initial values for transfer point i.
                    for (var fe = 0; fe < initialValuesOverrides.Count; fe++) {
                        var ff = initialValuesOverrides[fe];
                        if (ff != null) {
                            ec.Writer.WriteStartElement(InitialValuesOverrideTag);
                            XmlFormatter.WriteAttribute(ec.Writer, "Name", transferPointsList()[fe].InstanceName);
                            ff.WriteXml(ec.Writer, "InitialValues", "InitialValue");
                            ec.Writer.WriteEndElement();
                        }
                    }
                    ec.Writer.WriteEndElement();
                }
                eb.WriteAdditionalInformationForExternal(ec.Writer, this);
                ec.Writer.WriteEndElement();
            }
            // Table states are stored in a separate results file only when a path manager exists,
            // the default author allows keeping values, and the writer is not hidden. The file
            // extension comes from the context's store.
            if (pathManager != null && ResolveDefaultAuthor().IsKeepValuesAllowed() && eb.IsNotHidden) {
                ec.Writer.WriteStartElement(TableStatesDbStoreTag);
                XmlFormatter.WriteFragmentEntry(ec.Writer, eb, $@"Results\{Name}\TableStates{StoreExtensions.GetStore(Context).PreferredFileExtension}", ec.WriteModelStream);
                ec.Writer.WriteEndElement();
            }
            GetScheduleHelper().WriteXml(ec.Writer, eb);
            getObjectCollection().WriteXml(ec.Writer);
            GetBehaviorHelper().WriteXml(ec.Writer);
            GetFacilityHelper().WriteXml(ec.Writer, eb);
            getExperimentSetup().WriteXml(ec.Writer);
            getRunSetup().WriteXml(ec.Writer);
            getAnimationSettings().WriteXml(ec.Writer);
            getTagCollection().WriteXml(ec.Writer);
            getDataCollection().WriteXml(ec.Writer);
            getStateCollection().WriteXml(ec.Writer);
            getStatisticsSettings().WriteXml(ec.Writer);
            getSourceCollection().WriteXml(ec.Writer);
            getExpressionStore().WriteXml(ec.Writer);
            getResourceSettings().WriteXml(ec.Writer);
            getViewSettings().WriteXml(ec.Writer);
            getTaskSettings().WriteXml(ec.Writer);
            GetResourceCollection().WriteXml(ec.Writer);
            GetNodeCollection().WriteXml(ec.Writer);
            GetLinkCollection().WriteXml(ec.Writer);
            GetRouteCollection().WriteXml(ec.Writer);
            GetPathCollection().WriteXml(ec.Writer);
            // Only state tables that have bindings are written.
            foreach (ExportLogBase fi in EnumerateStateTables()) {
                if (fi.HasBindings()) {
                    fi.WriteLogXml(ec.Writer, eb);
                }
            }
            writeTagsXml(ec.Writer);
            writeStatesXml(ec.Writer);
            GetAddInManager().WriteXml(ec.Writer);
            SaveHistories(ec.Writer, eb);
            // The writer's extra-information hook runs last, after all of the model's own
            // sections.
            eb.WriteAdditionalInformationFor(ec.Writer, this);
        }

        /// <summary>
        /// Empty virtual hook that derived definitions can override to read their own attributes;
        /// WriteAttributesToXml is the matching write hook.
        /// </summary>
        protected virtual void ReadAttributesFromXml(XmlReader ea, XmlReadContext eb) {
        }
    }
}
