/*
 * Sends and fetches stored XML documents through an HTTP serialization service, addressed by
 * application, user, storage class and instance. SerObject is the message body in both directions
 * and is written and read with DataContractSerializer. Store POSTs it as XML, and Load GETs it
 * with the four names in the query string. The connection string serves as the service URL.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Web;

namespace Quavoria.Project
{
    /// <summary>
    /// The contract name and namespace set the root element and namespace of the XML, so they have
    /// to match what the service writes and expects.
    /// </summary>
    [DataContract(Name = "StorageController.SerObject", Namespace = "http://schemas.datacontract.org/2004/07/Quavoria.Service.Serialization.Controllers")]
    public class SerObject : IExtensibleDataObject
    {
        /// <summary>
        /// Backs ExtensionData, where DataContractSerializer keeps members it doesn't recognise so
        /// they survive a read followed by a write.
        /// </summary>
        ExtensionDataObject extensionData_Value;
        [DataMember]
        public String Application { get; set; }
        [DataMember]
        public String User { get; set; }
        [DataMember]
        public String StorageClass { get; set; }
        [DataMember]
        public String Instance { get; set; }
        [DataMember]
        public String XDoc { get; set; }
        [DataMember]
        public Boolean IsSuccess { get; set; }
        public ExtensionDataObject ExtensionData
        {
            get { return extensionData_Value; }
            set { extensionData_Value = value; }
        }
    }

    public class PersistObjectXmlToIIS : IPersistObjectXml
    {
        public string InstanceName { get; set; }
        public string ConnectionString { get; }

        public PersistObjectXmlToIIS(string connectionString)
        {
            InstanceName = "IIS";
            ConnectionString = AdjustConnectionString(connectionString);
        }

        /// <summary>
        /// Returns the string unchanged.
        /// </summary>
        private string AdjustConnectionString(string connectionString)
        {
            return connectionString;
        }

        /// <summary>
        /// Exceptions from creating the request, writing it or calling GetResponse, such as a
        /// WebException for an HTTP error status, are not caught here and reach the caller.
        /// </summary>
        public Boolean Store(String application, String user, String storageClass, String instance, String xdoc)
        {
            bool result = false;

            // Compose SynXmlObject
            SerObject so = new SerObject { Application = application, User = user, StorageClass = storageClass, Instance = instance, XDoc = xdoc };

            // Prepare http Request
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(ConnectionString);
            webRequest.Accept = "application/xml";
            webRequest.ContentType = "application/xml";
            webRequest.Method = "POST";

            DataContractSerializer ser = new DataContractSerializer(typeof(SerObject));

            // Open request stream
            using (Stream requestStream = webRequest.GetRequestStream())
            {
                if (requestStream == null)
                {
                    return false;
                }
                // Serialize to request stream
                ser.WriteObject(requestStream, so);
                requestStream.Close();
            }

            // Read response
            using (WebResponse response = webRequest.GetResponse())
            {
                if (response == null)
                {
                    return false;
                }
                // Success means the response has no body or an unknown length (ContentLength -1);
                // a response with any content counts as failure.
                if (response.ContentLength <= 0)
                {
                    result = true;
                }
                response.Close();
            }
            return result;
        }

        /// <summary>
        /// Loads the stored XML document for the given key from the serialization service.
        /// </summary>
        /// <param name="application">At key-left</param>
        /// <param name="user">At key-left</param>
        /// <param name="storageClass">At key-left</param>
        /// <param name="instance">At key-left</param>
        /// <param name="xdoc">At key-right to be read from the connected medium. 
        /// Reference for higher used, ref replaces out to enable sending in as a possible stream object</param>
        /// <returns>true if success</returns>
        public Boolean Load(String application, String user, String storageClass, String instance, ref String xdoc)
        {
            // Returns true only after the service answers with IsSuccess set; every other path
            // reports through UiMessage and returns false.
            bool result = false;
            WebClient queryClient = null;
            Stream responseStream = null;

            // Call webservice for value
            try
            {
                queryClient = new WebClient();
                // Each name is URL-encoded before it goes into the query string.
                queryClient.QueryString.Add("Application", HttpUtility.UrlEncode(application));
                queryClient.QueryString.Add("User", HttpUtility.UrlEncode(user));
                queryClient.QueryString.Add("StorageClass", HttpUtility.UrlEncode(storageClass));
                queryClient.QueryString.Add("Instance", HttpUtility.UrlEncode(instance));
                queryClient.Headers.Add("Content-type: text/xml;charset=utf-8");

                // Open service GET connection
                responseStream = queryClient.OpenRead(ConnectionString);
                DataContractSerializer myDeserializer = new DataContractSerializer(typeof(SerObject));
                SerObject so = (SerObject)myDeserializer.ReadObject(responseStream);

                if (so == null)
                {
                    UiMessage.Display(string.Format("Serialization service Return null. Serialize no data stored for Application: {0}, User: {1}, StorageClass: {2}, Instance: {3}", application, user, storageClass, instance), UiMessage.eType.Alarm);
                    return false;
                }
                if (!so.IsSuccess)
                {
                    // On failure, the service's XDoc is shown as the reason text.
                    UiMessage.Display(string.Format("Serialization service failed: {4}. \n Serialize no data stored for Application: {0}, User: {1}, StorageClass: {2}, Instance: {3}", application, user, storageClass, instance, so.XDoc), UiMessage.eType.Alarm);
                    return false;
                }
                // xdoc is left untouched on every failing path.
                xdoc = so.XDoc;
                result = true;
            }
            catch (Exception ex)
            {
                UiMessage.Display("No connection to serialization service on GET at " + ConnectionString + ". Reason: " + ex.Message.ToString(), ex.StackTrace, UiMessage.eType.Alarm);
            }
            finally
            {
                // Runs on every path, including the early returns above.
                responseStream?.Close();
                queryClient?.Dispose();
            }
            return result;
        }
    }
}
