namespace PelmeVel.Models {
    using System.ComponentModel;
    using System.Xml.Serialization;
    
    /// <remarks/>
    [global::System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [global::System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    public  class Settings {
        /// <remarks/>
        public string ClientDirectory { get; set; }

        /// <remarks/>
        public uint CurrentClientVersion { get; set; }

        /// <remarks/>
        public int GameLanguageCode { get; set; }

        /// <remarks/>
        public string GameUISkinName { get; set; }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(100)]
        public int GameUIScaling { get; set; } = 100;

        /// <remarks/>
        [XmlIgnore]
        public SettingsStore Manager { get; set; }

        /// <summary>
        ///  Saves the setting with the Manager that is connected to it.
        /// </summary>
        /// <exception cref="System.NullReferenceException">
        ///  Manager is null (not set).
        /// </exception>
        public void Apply() {
            // Manager is marked XmlIgnore, so a Settings read from XML has none until the caller
            // assigns it. Checking first gives a clear message instead of a bare dereference
            // failure.
            if(Manager == null)
                throw new System.NullReferenceException("Settings manager is not set.");

            // Writing is left entirely to the store; this object does no I/O itself.
            Manager.Save();
        }
    }
}
