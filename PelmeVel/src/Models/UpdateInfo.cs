namespace PelmeVel.Models {
    /// <remarks/>
    [global::System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [global::System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    public  class UpdateInfo : Valraria.Updater.Xml.UpdateInfo {
        /// <remarks/>
        public UpdateInfoNotify Notify { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Server", IsNullable=false)]
        public UpdateInfoServer[] Servers { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Language", IsNullable=false)]
        public UpdateInfoLanguage[] GameLanguages { get; set; }
    }
}
