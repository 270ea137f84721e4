/*
 * Keeps the chosen language as an enum and, whenever it is set, turns it into a CultureInfo and
 * hands that to every registered callback. The auto value stands for the culture that was current
 * when the object was built.
 */
using System;
using System.Globalization;

namespace Quavoria.UP.Client.Models
{
  public class LanguageOptions
  {

    public enum eLangCode { auto, en, de, es, it, pt, cs, zh, ko, hu, sk };

    protected eLangCode m_selectedFeature;

    public delegate void SetLanguageDelegate(CultureInfo ci);
    SetLanguageDelegate m_setLanguageCb;
    public void SetLanguageCb(SetLanguageDelegate cb)
    {
      // Adds to the chain instead of replacing it, so registering the same callback twice calls it
      // twice.
      m_setLanguageCb += cb;
    }
    CultureInfo m_autoCi;

    public LanguageOptions()
    {
      m_selectedFeature = eLangCode.auto;
      m_autoCi = CultureInfo.CurrentCulture;
    }

    public eLangCode SelectedLanguage
    {
      get
      {
        return m_selectedFeature;
      }

      set
      {
        m_selectedFeature = value;
        SetCulture();
      }
    }

    public string SelectedLanguageName
    {
      get
      {
        return SelectedLanguage.ToString();
      }
      set
      {

        // Unknown or differently cased text, such as "fr" or "EN", falls back to auto.
        if (!Enum.TryParse<eLangCode>(value, out eLangCode feat))
          feat = eLangCode.auto;
        SelectedLanguage = feat;
      }
    }


    protected void SetCulture()
    {
      CultureInfo ci;
      if (m_selectedFeature == eLangCode.auto)
      {
        ci = m_autoCi;
      }
      else
      {
        ci = CultureInfo.GetCultureInfo(m_selectedFeature.ToString());
      }

      var tmp = m_setLanguageCb;
      if (tmp != null)
        tmp(ci);
    }


  }
}
