namespace Jam.Validation {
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jam.Validation.ValidatorResource", typeof(ValidatorResource).Assembly);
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
        
        internal static string ErrorString_eInvalidHostname {
            get {
                return ResourceManager.GetString("ErrorString_eInvalidHostname", resourceCulture);
            }
        }
        
        internal static string ErrorString_eInvalidIp {
            get {
                return ResourceManager.GetString("ErrorString_eInvalidIp", resourceCulture);
            }
        }
        
        internal static string ErrorString_eInvalidIpv4 {
            get {
                return ResourceManager.GetString("ErrorString_eInvalidIpv4", resourceCulture);
            }
        }
        
        internal static string ErrorString_eInvalidIpv6 {
            get {
                return ResourceManager.GetString("ErrorString_eInvalidIpv6", resourceCulture);
            }
        }
        
        internal static string ErrorString_eInvalidMac {
            get {
                return ResourceManager.GetString("ErrorString_eInvalidMac", resourceCulture);
            }
        }
        
        internal static string ErrorString_ePrefixDesc_Invalid {
            get {
                return ResourceManager.GetString("ErrorString_ePrefixDesc_Invalid", resourceCulture);
            }
        }
        
        internal static string ErrorString_eInvalidNetmask {
            get {
                return ResourceManager.GetString("ErrorString_eInvalidNetmask", resourceCulture);
            }
        }
        
        internal static string ErrorString_eIsNotAValidRegexPattern {
            get {
                return ResourceManager.GetString("ErrorString_eIsNotAValidRegexPattern", resourceCulture);
            }
        }
        
        internal static string ErrorString_Value {
            get {
                return ResourceManager.GetString("ErrorString_Value", resourceCulture);
            }
        }
        
        internal static string ErrorString_ShouldBeLessOrEqual {
            get {
                return ResourceManager.GetString("ErrorString_ShouldBeLessOrEqual", resourceCulture);
            }
        }
        
        internal static string ErrorString_ShouldBeBetween {
            get {
                return ResourceManager.GetString("ErrorString_ShouldBeBetween", resourceCulture);
            }
        }
        
        internal static string ErrorString_ShouldBeGreaterOrEqual {
            get {
                return ResourceManager.GetString("ErrorString_ShouldBeGreaterOrEqual", resourceCulture);
            }
        }
        
        internal static string ErrorString_And {
            get {
                return ResourceManager.GetString("ErrorString_And", resourceCulture);
            }
        }
        
        internal static string ErrorString_eStringCanNotBeNullOrEmptyError {
            get {
                return ResourceManager.GetString("ErrorString_eStringCanNotBeNullOrEmptyError", resourceCulture);
            }
        }
        
        internal static string ReferenceSource {
            get {
                return ResourceManager.GetString("ReferenceSource", resourceCulture);
            }
        }
        
        internal static string ErrorString_eInvalidPath {
            get {
                return ResourceManager.GetString("ErrorString_eInvalidPath", resourceCulture);
            }
        }
        
        internal static string ErrorString_NotContainNulls {
            get {
                return ResourceManager.GetString("ErrorString_NotContainNulls", resourceCulture);
            }
        }
        
        internal static string ErrorString_ePathCould_not_be_resolvedError {
            get {
                return ResourceManager.GetString("ErrorString_ePathCould_not_be_resolvedError", resourceCulture);
            }
        }
        
        internal static string ErrorString_ePortInvalid {
            get {
                return ResourceManager.GetString("ErrorString_ePortInvalid", resourceCulture);
            }
        }
    }
}
