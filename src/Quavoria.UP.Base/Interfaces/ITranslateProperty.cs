/*
 * Declares a translatable string property and a DeepClone returning object, so callers must cast.
 */
namespace Quavoria.UP.Base.Interfaces
{
    public interface ITranslateProperty
    {
        #region Public Members

        string TranslateProperty { get; set; }

        #endregion
        #region Public Methods

        object DeepClone();

        #endregion
    }
}
