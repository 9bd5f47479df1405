namespace PelmeVel.Models {
    /// <remarks/>
    [global::System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    public  class UpdateInfoServer {
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Host { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ushort Port { get; set; }
    }
}
