/*
 * Persists the selected language as a string through the project's object serializer. Instances
 * made by Create are wired to a serializer context, while one built only by the constructor stays
 * in construction mode and ignores Serialize.
 */
using Quavoria.Project;

namespace Quavoria.UP.Client.Models
{
  public class LanguageSelectionModel : ISerializableObject
  {
    protected ObjectSerializerContext m_objectSerializerContext;
    public string SelectedLanguage { get; set; }






    // General interface
    public string InstanceName { get; set; }

    protected bool m_isUnderConstruction = true;

    public LanguageSelectionModel()
    {
      SelectedLanguage = "auto";
    }
    public void Serialize()
    {
      // Skipped until Create has attached the context, so a bare instance never writes.
      if (m_isUnderConstruction) return;
      ObjectSerializer<LanguageSelectionModel>.Serialize(this, m_objectSerializerContext);
    }

    public static LanguageSelectionModel Create(string instanceName, ObjectSerializerContext sc)
    {
      LanguageSelectionModel languageSelection = ObjectSerializer<LanguageSelectionModel>.Deserialize(instanceName, sc);
      languageSelection.m_objectSerializerContext = sc;
      languageSelection.m_isUnderConstruction = false;
      return languageSelection;
    }

    public void SerializeToXml(ref string xml)
    {
      ObjectSerializer<LanguageSelectionModel>.SerializeToXml(this, ref xml);
    }

  }
}
