namespace Storage
{
    /// <summary>
    /// Accessors of the settings written as attributes of the definition's element (library
    /// visibility, floating point comparison, undoable table imports, Express availability),
    /// of its compatibility flags and of its protection and icon.
    /// </summary>
    internal partial class ObjectDefinition
    {
        // AllowInteractiveEntryOfNonStandardElementNames and
        // ParseParentObjectWithFallbackToExpressionParent; both are off unless a file sets them.
        private bool allowNonStandardElementNames;
        private bool parseParentObjectWithFallback;

        public Dorvetec.Containers.LibraryVisibility GetLibraryVisibility()
        {
            return libraryVisibility;
        }

        public void SetLibraryVisibility(Dorvetec.Containers.LibraryVisibility value)
        {
            libraryVisibility = value;
        }

        public Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode GetComparisonMode()
        {
            return comparisonMode;
        }

        public void SetComparisonMode(Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode value)
        {
            comparisonMode = value;
        }

        /// <summary>
        /// The relative tolerance of floating point comparisons (1E-09 unless a file sets it).
        /// </summary>
        public double GetPivotX()
        {
            return comparisonTolerance;
        }

        public void SetPivotX(double value)
        {
            comparisonTolerance = value;
        }

        /// <summary>
        /// The absolute tolerance of floating point comparisons (1E-12 unless a file sets it).
        /// </summary>
        public double GetPivotY()
        {
            return pivotY;
        }

        public void SetPivotY(double value)
        {
            pivotY = value;
        }

        /// <summary>
        /// Whether table imports can be undone (UndoableTableImports).
        /// </summary>
        public bool IsPublished()
        {
            return isPublished;
        }

        public void SetPublished(bool value)
        {
            isPublished = value;
        }

        /// <summary>
        /// Whether the definition is available for Express (AvailableForExpress).
        /// </summary>
        public bool IsExported()
        {
            return isExported;
        }

        /// <summary>
        /// The revision the definition was made available for Express at; -1 when none was.
        /// </summary>
        public int ResolveRevision()
        {
            return availableForExpressRevision;
        }

        /// <summary>
        /// Whether the definition was made available for Express at the revision it has now; a
        /// later revision is not covered until it is made available again.
        /// </summary>
        public bool IsCurrentRevision()
        {
            return IsExported() && ResolveRevision() == GetNestingDepth();
        }

        // Compatibility flags, in the order of the Compatibility element.

        /// <summary>ParseElementFunctionsInExpressionsLast.</summary>
        public bool IsImported()
        {
            return isImported;
        }

        public void SetImported(bool value)
        {
            isImported = value;
        }

        /// <summary>ParseNonEntityAssociatedObjectForPropertyReference.</summary>
        public bool IsValidated()
        {
            return isExportable;
        }

        public void SetValidated(bool value)
        {
            isExportable = value;
        }

        /// <summary>AllowInteractiveEntryOfNonStandardElementNames.</summary>
        public bool IsLocked()
        {
            return allowNonStandardElementNames;
        }

        public void SetLocked(bool value)
        {
            allowNonStandardElementNames = value;
        }

        /// <summary>ParsePropertiesForObjectTypeForAutoCreatedObjectsFirst.</summary>
        public bool IsMigrated()
        {
            return isDefault;
        }

        public void SetMigrated(bool value)
        {
            isDefault = value;
        }

        /// <summary>ParseParentObjectWithFallbackToExpressionParent.</summary>
        public bool IsArchived()
        {
            return parseParentObjectWithFallback;
        }

        public void SetArchived(bool value)
        {
            parseParentObjectWithFallback = value;
        }

        /// <summary>
        /// Whether the definition is protected (a protection challenge was set or read).
        /// </summary>
        public bool HasPendingName()
        {
            return !string.IsNullOrEmpty(protectionChallenge);
        }

        /// <summary>
        /// The views left visible when the definition is protected (ProtectedViews).
        /// </summary>
        public string GetAuthorName()
        {
            return authorName;
        }

        public System.Drawing.Image Icon
        {
            get { return modelImage; }
            set { modelImage = value; }
        }

        public byte[] IconData
        {
            get { return iconData; }
            set { iconData = value; }
        }

        public string GetSavedName()
        {
            return savedName;
        }

        public void SetSavedName(string value)
        {
            savedName = value ?? "";
        }

        /// <summary>
        /// The folder where this machine remembers protected definitions, one entry per model id
        /// (read by ReadFromXml after the protection challenge).
        /// </summary>
        internal string GetFolderPath()
        {
            return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dorvetec", "ProtectedModels");
        }

        /// <summary>
        /// Whether this machine remembers the protected definition as unlocked.
        /// </summary>
        internal void SetSaving(bool value)
        {
            isUnlocked = value;
        }
    }
}
