namespace Jam.Validators {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ValidatorResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ValidatorResource() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jam.Validators.ValidatorResource", typeof(ValidatorResource).Assembly);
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
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string DirectoryPathValidator_PathIsNullOrEmpty {
            get {
                return ResourceManager.GetString("DirectoryPathValidator_PathIsNullOrEmpty", resourceCulture);
            }
        }
        
        internal static string DirectoryPathValidator_PathNotValid {
            get {
                return ResourceManager.GetString("DirectoryPathValidator_PathNotValid", resourceCulture);
            }
        }
        
        internal static string EMailValidator_MailAddressNotValid {
            get {
                return ResourceManager.GetString("EMailValidator_MailAddressNotValid", resourceCulture);
            }
        }
        
        internal static string FilePathValidator_FileNameIsNullOrEmpty {
            get {
                return ResourceManager.GetString("FilePathValidator_FileNameIsNullOrEmpty", resourceCulture);
            }
        }
        
        internal static string FilePathValidator_FileNameNotValid {
            get {
                return ResourceManager.GetString("FilePathValidator_FileNameNotValid", resourceCulture);
            }
        }
        
        internal static string IPAddressValidator_IPNotValid {
            get {
                return ResourceManager.GetString("IPAddressValidator_IPNotValid", resourceCulture);
            }
        }
        
        internal static string IPv4AddressValidator_IPNotValid {
            get {
                return ResourceManager.GetString("IPv4AddressValidator_IPNotValid", resourceCulture);
            }
        }
        
        internal static string IPv6AddressValidator_IPNotValid {
            get {
                return ResourceManager.GetString("IPv6AddressValidator_IPNotValid", resourceCulture);
            }
        }
        
        internal static string StringValidator_NotAString {
            get {
                return ResourceManager.GetString("StringValidator_NotAString", resourceCulture);
            }
        }
    }
}
