namespace ServiceConfigurationIO {
    using System.Runtime.Serialization;

    /// <summary>
    /// Identifies the "reply to" information from the contacted module.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute()]
    public struct NodeContactInfo : System.Runtime.Serialization.IExtensibleDataObject {
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        private uint addressField;
        private string communityField;
        private string ipField;
        private int portField;

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        /// <summary>
        /// The address where the module replies.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint address {
            get {
                return this.addressField;
            }
            set {
                this.addressField = value;
            }
        }

        /// <summary>
        /// The node community.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string community {
            get {
                return this.communityField;
            }
            set {
                this.communityField = value;
            }
        }

        /// <summary>
        /// The ip address of the node.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ip {
            get {
                return this.ipField;
            }
            set {
                this.ipField = value;
            }
        }

        /// <summary>
        /// The ip port of the node.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int port {
            get {
                return this.portField;
            }
            set {
                this.portField = value;
            }
        }
    }
}
