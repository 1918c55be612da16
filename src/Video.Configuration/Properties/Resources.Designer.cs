namespace Video.Configuration.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Video.Configuration.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} fps.
        /// </summary>
        internal static string FPS_STRING {
            get {
                return ResourceManager.GetString("FPS_STRING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To list available video formats, the hardware must be initialized..
        /// </summary>
        internal static string LIST_VIDEO_FORMATS_REQUIRES_HARDWARE_INITIALIZATION {
            get {
                return ResourceManager.GetString("LIST_VIDEO_FORMATS_REQUIRES_HARDWARE_INITIALIZATION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Storing a video of a quality higher than 95 results in a file size and data traffic increase which is not acceptable under normal operating conditions..
        /// </summary>
        internal static string QUALITY_INFORMATION {
            get {
                return ResourceManager.GetString("QUALITY_INFORMATION", resourceCulture);
            }
        }
    }
}
