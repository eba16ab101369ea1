namespace Garvanex.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Garvanex.Properties.Resources", typeof(Resources).Assembly);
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
        
        /// <summary>
        ///   Looks up a localized string similar to Confirmation.
        /// </summary>
        public static string Dialog_Caption_Confirmation {
            get {
                return ResourceManager.GetString("Dialog_Caption_Confirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        public static string Dialog_Caption_Error {
            get {
                return ResourceManager.GetString("Dialog_Caption_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Warning.
        /// </summary>
        public static string Dialog_Caption_Warning {
            get {
                return ResourceManager.GetString("Dialog_Caption_Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The hint may have at most {0} characters.
        /// </summary>
        public static string SetPasswordDialogViewModel_Hint_too_long_Format {
            get {
                return ResourceManager.GetString("SetPasswordDialogViewModel_Hint_too_long_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The passwords differ.
        /// </summary>
        public static string SetPasswordDialogViewModel_Passwords_differ {
            get {
                return ResourceManager.GetString("SetPasswordDialogViewModel_Passwords_differ", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The password can't be empty.
        /// </summary>
        public static string TrackSelectionViewModel_Password_cannot_be_empty {
            get {
                return ResourceManager.GetString("TrackSelectionViewModel_Password_cannot_be_empty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set password
        /// </summary>
        public static string TrackSelectionViewModel_Set_password {
            get {
                return ResourceManager.GetString("TrackSelectionViewModel_Set_password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The backup's video is encrypted with this password; the portable player asks for it.
        /// </summary>
        public static string TrackSelectionViewModel_Set_Password_description {
            get {
                return ResourceManager.GetString("TrackSelectionViewModel_Set_Password_description", resourceCulture);
            }
        }
    }
}
