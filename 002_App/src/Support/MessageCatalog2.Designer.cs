namespace Support {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // Texts of the optimization experiment add-in: parameter annotations and its messages.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class MessageCatalog2 {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal MessageCatalog2() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Support.MessageCatalog2", typeof(MessageCatalog2).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string ConfidenceLevelAnnotation {
            get {
                return ResourceManager.GetString("ConfidenceLevelAnnotation", resourceCulture);
            }
        }
        
        public static string IncludeAnnotation {
            get {
                return ResourceManager.GetString("IncludeAnnotation", resourceCulture);
            }
        }
        
        public static string IncrementAnnotation {
            get {
                return ResourceManager.GetString("IncrementAnnotation", resourceCulture);
            }
        }
        
        public static string MaxReplicationsAnnotation {
            get {
                return ResourceManager.GetString("MaxReplicationsAnnotation", resourceCulture);
            }
        }
        
        public static string MaxScenariosAnnotation {
            get {
                return ResourceManager.GetString("MaxScenariosAnnotation", resourceCulture);
            }
        }
        
        public static string MaximumValueAnnotation {
            get {
                return ResourceManager.GetString("MaximumValueAnnotation", resourceCulture);
            }
        }
        
        public static string MinReplicationsAnnotation {
            get {
                return ResourceManager.GetString("MinReplicationsAnnotation", resourceCulture);
            }
        }
        
        public static string MinimumValueAnnotation {
            get {
                return ResourceManager.GetString("MinimumValueAnnotation", resourceCulture);
            }
        }
        
        public static string NonlinearConstraintMessage {
            get {
                return ResourceManager.GetString("NonlinearConstraintMessage", resourceCulture);
            }
        }
        
        public static string ObjectiveTypeAnnotation {
            get {
                return ResourceManager.GetString("ObjectiveTypeAnnotation", resourceCulture);
            }
        }
        
        public static string RelativeErrorAnnotation {
            get {
                return ResourceManager.GetString("RelativeErrorAnnotation", resourceCulture);
            }
        }
        
        public static string UnlicensedLimitMessage {
            get {
                return ResourceManager.GetString("UnlicensedLimitMessage", resourceCulture);
            }
        }
        
        public static string WeightAnnotationFormat {
            get {
                return ResourceManager.GetString("WeightAnnotationFormat", resourceCulture);
            }
        }
    }
}
