/*
 * Describes one language entry read from XML attributes of the update info, and turns it into
 * display text by appending a status label for each flag that is set.
 */
namespace PelmeVel.Models {
    /// <remarks/>
    [global::System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    public  class UpdateInfoLanguage {
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int LangCode { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FolderName { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DisplayName { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Experimental { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Outdated { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool CommunitySupported { get; set; }

        public override string ToString() {
            // A null DisplayName is treated as empty by the string additions below, but if no flag
            // is set too, the method returns null.
            var text = DisplayName;

            // Labels are appended in a fixed order, so an entry both experimental and outdated
            // yields the name, then the experimental label, then the outdated label.
            if(Experimental) text += StringTableResources.LanguageExperimentalLabel;
            if(Outdated) text += StringTableResources.LanguageOutdatedLabel;
            if(CommunitySupported) text += StringTableResources.LanguageCommunitySupportedLabel;

            return text;
        }
    }
}
