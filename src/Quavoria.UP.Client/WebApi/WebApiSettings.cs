/*
 * Stores the web API base address for persistence through the object serializer, alongside a test
 * result that is kept out of the XML. Create prepares an instance and attaches the serializer
 * context that Serialize needs.
 */
using Quavoria.Project;
using System.Xml.Serialization;

namespace Quavoria.UP.Client.WebApi
{
  public class WebApiSettings : ISerializableObject
  {
    protected ObjectSerializerContext m_objectSerializerContext;

    public string WebApiUrl { get; set; }

    /// <summary>
    /// Excluded from XML; Create clears it through Initialize rather than restoring it.
    /// </summary>
    [XmlIgnore]
    public string TestResult { get; set; }

    protected bool m_isUnderConstruction = true;

    public WebApiSettings()
    {
      WebApiUrl = "https://localhost:44348";
    }

    protected void Initialize()
    {
      TestResult = "";
    }

    public string InstanceName { get; set; }

    public static WebApiSettings Create(string instanceName, ObjectSerializerContext sc)
    {
      WebApiSettings settings = ObjectSerializer<WebApiSettings>.Deserialize(instanceName, sc);
      settings.Initialize();
      settings.m_objectSerializerContext = sc;
      settings.m_isUnderConstruction = false;
      return settings;
    }

    public void Serialize()
    {
      // Does nothing until Create finishes.
      if (m_isUnderConstruction) return;
      ObjectSerializer<WebApiSettings>.Serialize(this, m_objectSerializerContext);
    }
    public void SerializeToXml(ref string str)
    {
      ObjectSerializer<WebApiSettings>.SerializeToXml(this, ref str);
    }

  }
}
