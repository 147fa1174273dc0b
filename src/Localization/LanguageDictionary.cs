/*
 * Looks up translated text by key and converts it to the requested type. It falls back to the
 * caller's default when the key is missing or empty or the conversion fails. The null dictionary,
 * which the context holds before any language is set, always returns the default, and subclasses
 * can override OnTranslate in the same way.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;

namespace ElroTro.Localization
{
    internal class LanguageDictionary
    {
        private readonly Dictionary<string, string> m_data;

        /// <summary>
        /// Name must be non-empty, and culture and data must be non-null. The data dictionary is
        /// kept by reference as passed.
        /// </summary>
        public LanguageDictionary(string name, CultureInfo culture, Dictionary<string, string> data)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));

            Name = name;
            Culture = culture ?? throw new ArgumentNullException(nameof(culture));
            m_data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public CultureInfo Culture { get; }

        public string Name { get; }

        /// <summary>
        /// With TValue string, a hit returns the stored text and any miss returns defaultValue
        /// unchanged.
        /// </summary>
        public TValue Translate<TValue>(string key, string defaultValue)
            => (TValue)Translate(key, defaultValue, typeof(TValue));

        public object Translate(string key, object defaultValue, Type type)
            => OnTranslate(key, defaultValue, type);

        /// <summary>
        /// Missing or empty keys, and text that can't be converted, give the default. For type object
        /// the raw text is returned, and other types go through their TypeDescriptor converter.
        /// </summary>
        public virtual object OnTranslate(string key, object defaultValue, Type type)
        {
            if (string.IsNullOrEmpty(key))
            {
                Debug.WriteLine("Uid must not be null or empty");
                return defaultValue;
            }

            if (!m_data.ContainsKey(key))
            {
                Debug.WriteLine($"Uid {key} was not found in the {Name} dictionary");
                return defaultValue;
            }

            var text = m_data[key];

            try
            {
                // For type int, the text "12" becomes 12 through the int converter, while "abc"
                // throws, is logged, and the default is returned.
                return type == typeof(object) ? text : TypeDescriptor.GetConverter(type).ConvertFromString(text);
            }
            catch (Exception e)
            {
                Debug.WriteLine($"Failed to translate text {text} in dictionary {Name}:\n{e.Message}");
            }
            return defaultValue;
        }

        internal static LanguageDictionary NullDictionary { get; } = new NullLanguageDictionary();

        private sealed class NullLanguageDictionary : LanguageDictionary
        {
            /// <summary>
            /// Takes its name and culture from the installed UI culture and holds no entries.
            /// </summary>
            public NullLanguageDictionary() : base(CultureInfo.InstalledUICulture.EnglishName, CultureInfo.InstalledUICulture, new Dictionary<string, string>()) { }

            public override object OnTranslate(string key, object defaultValue, Type type) => defaultValue;
        }
    }
}
