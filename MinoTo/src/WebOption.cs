/*
 * Stores one option string for the entry with ugId. DataContract marks the class for
 * DataContractSerializer, which writes only members marked DataMember, and all three here are
 * marked.
 */
using System.Runtime.Serialization;

namespace MinoTo
{
    [DataContract]
    public class WebOption
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public int ugId { get; set; }
        [DataMember]
        public string OptionValue { get; set; }
    }
}
