/*
 * Holds one exchange for the web API as a data contract: string fields for application, user,
 * section and parameter, plus a document string XDoc with its type name and encoding. Status
 * defaults to Success with an empty message, and Major/Minor default to ApiVersion.Versions.This,
 * so a new object reports the current version. Through IExtensibleDataObject, members the
 * serializer cannot map are kept in ExtensionData and written back on reserialization.
 */
using Quavoria.UP.Base;
using System.Collections.Generic;
using System.Text.Json;
using System.Runtime.Serialization;

namespace Quavoria.UP.Base.WebApi
{
    // Data Transfer Class

    public class XmlTransferObject : IExtensibleDataObject
    {
        ExtensionDataObject extensionData_Value;

        [DataMember]
        public KeyValuePair<ResponseStatus , string> Status { get; set; } = new KeyValuePair<ResponseStatus , string>(ResponseStatus.Success , "");
        [DataMember]
        public int Major { get; set; } = ApiVersion.Versions.This.Major;
        [DataMember]
        public int Minor { get; set; } = ApiVersion.Versions.This.Minor;

        [DataMember]
        public string Application { get; set; }
        [DataMember]
        public string User { get; set; }
        [DataMember]
        public string Section { get; set; }
        [DataMember]
        public string Parameter { get; set; }
        [DataMember]
        public string XDocTypeName { get; set; }
        [DataMember]
        public EncodingType XDocEncoding { get; set; }
        [DataMember]
        public string XDoc { get; set; }
        [DataMember]
        public CommunicationValidation Communication { get; set; }

        public ExtensionDataObject ExtensionData
        {
            get
            {
                return extensionData_Value;
            }

            set
            {
                extensionData_Value = value;
            }
        }
    }
}
