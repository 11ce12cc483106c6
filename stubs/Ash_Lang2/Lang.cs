// Stand-in for the maker's translation library (Ash_Lang2): it knows one language, so every text
// is the default text the caller gives.
using System.Windows;

namespace Ash_Lang2.Interop
{
    /// <summary>
    /// _ is free of WPF types, so code without WPF (the tests) can call it; only _to needs WindowsBase.
    /// </summary>
    public static class Lang
    {
        public static string _(string key, string defaultText)
        {
            return defaultText;
        }

        /// <summary>Sets the text on the target's property and returns it as a TranslationObject.</summary>
        public static TranslationObject _to(string key, string defaultText, DependencyObject target, DependencyProperty property)
        {
            var translation = new TranslationObject(_(key, defaultText));
            target.SetValue(property, translation.Text);
            return translation;
        }
    }

    /// <summary>A translated text; ToString gives the text, so it can stand as a control's Content.</summary>
    public class TranslationObject
    {
        public TranslationObject(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public override string ToString()
        {
            return Text;
        }
    }
}

namespace Ash_Lang2
{
    public class Language
    {
        public Language(string fullID)
        {
            FullID = fullID;
        }

        /// <summary>Language and region, e.g. "en-US".</summary>
        public string FullID { get; private set; }
    }

    public static class AshLangManager
    {
        private static readonly Language s_english = new Language("en-US");

        public static Language CurrentLanguage
        {
            get { return s_english; }
        }

        /// <summary>Never raised: there is only one language.</summary>
        public static event System.EventHandler LanguageChanged
        {
            add { }
            remove { }
        }
    }
}
