/*
 * Callback signature that receives the language that was just applied.
 */
namespace LordaNia
{
    using Model;

    public delegate void LanguageChanged(LanguageMeta newLanguage);
}
