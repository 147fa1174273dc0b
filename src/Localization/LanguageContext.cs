/*
 * Holds the current language dictionary in one shared instance and notifies bindings when it
 * changes. Setting it also switches the current thread's UI culture.
 */
using System.Threading;

using Caliburn.Micro;

namespace ElroTro.Localization
{
    internal sealed class LanguageContext : PropertyChangedBase
    {
        private LanguageDictionary m_dictionary = LanguageDictionary.NullDictionary;

        public LanguageContext()
        {
            
        }

        public static LanguageContext Instance { get; } = new LanguageContext();

        public LanguageDictionary Dictionary
        {
            get => m_dictionary;
            set
            {
                // Null and the same instance are ignored, so neither one causes a notification or
                // a culture change.
                if (value == null || ReferenceEquals(value, m_dictionary))
                    return;

                m_dictionary = value;
                Thread.CurrentThread.CurrentUICulture = m_dictionary.Culture;
                NotifyOfPropertyChange(() => Dictionary);
            }
        }
    }
}
