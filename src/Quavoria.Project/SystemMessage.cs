namespace Quavoria.Project
{
    /// <summary>
    /// Reasons of the application-wide callbacks, passed to ApplicationCallback by name.
    /// </summary>
    public enum SystemMessage { LanguageChanged }
}
