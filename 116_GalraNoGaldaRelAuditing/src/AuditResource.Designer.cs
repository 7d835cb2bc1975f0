namespace GalraNo.GaldaRel.Auditing {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    ///   It holds the audit message templates AuditResourceUtility.GetAuditResourceByKey fills in;
    ///   no caller asks for one, so the .resx has no entries.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class AuditResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal AuditResource() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GalraNo.GaldaRel.Auditing.AuditResource", typeof(AuditResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
    }
}
