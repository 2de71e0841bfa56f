namespace _1258_Manager.Properties {
    /// <summary>
    ///   En sterkt skrevet ressursklasse for å søke etter lokalisert strenger, osv.
    /// </summary>
    // StronglyTypedResourceBuilder har generert denne klassen automatisk via et verktøy,
    // for eksempel ved å bruke ResGen eller Visual Studio.
    // For å legge til eller fjerne et medlem må du redigere .ResX-filen og deretter kjøre ResGen
    // med /str-alternativet, eller gjenoppbygge VS-prosjektet.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returnerer hurtigbufferen for ResourceManager-instansen som brukes av denne klassen.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("_1258_Manager.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overstyr gjeldende tråds CurrentUICulture-egenskap for alle
        ///   ressurstilordningsoppslag ved å bruke denne klassen med sterk skriving.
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
        
        /// <summary>
        ///   Ser opp et lokalisert ikon av typen System.Drawing.Icon.
        /// </summary>
        internal static System.Drawing.Icon AppIco {
            get {
                object obj = ResourceManager.GetObject("AppIco", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
    }
}
