/*
 * Loads every *.xml localization file from the languages directory at construction, keyed by
 * culture, and switches the shared LanguageContext singleton to one of them. Initialize walks the
 * files, and Parse turns each into a LanguageDictionary, using GetAttribute for every required
 * attribute. Faulty files are logged and skipped rather than stopping startup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ElroTro.Localization;

namespace ElroTro.Services
{
    /// <summary>
    /// Language service. Used to manage localization.
    /// </summary>
    internal class LanguageService : ILanguageService
    {
        /// <summary>
        /// Initializes new instance.
        /// </summary>
        /// <param name="applicationService">Application service. Must be specified.</param>
        public LanguageService(IApplicationService applicationService)
        {
            if(applicationService == null)
                throw new ArgumentNullException(nameof(applicationService));

            RegisteredDictionaries = new Dictionary<CultureInfo, LanguageDictionary>();
            
            // Loading runs inside the constructor, so every file error has been logged by the time
            // the service is returned.
            Initialize(applicationService.LanguagesDirectoryPath);
        }


        /// <summary>
        /// Registered language dictionaries.
        /// </summary>
        public Dictionary<CultureInfo, LanguageDictionary> RegisteredDictionaries { get; }

        
        /// <summary>
        /// Sets current language by culture name.
        /// </summary>
        /// <param name="cultureName">Culture name. Must be not null nor empty.</param>
        public void SetLanguage(string cultureName)
        {
            if(string.IsNullOrEmpty(cultureName))
                throw new ArgumentNullException(nameof(cultureName));

            // Matching is exact and ordinal on the culture name, so "en-US" does not match a
            // dictionary registered as "en". An unknown name selects
            // LanguageDictionary.NullDictionary instead of throwing.
            SetLanguage(RegisteredDictionaries.Values.FirstOrDefault(x => x.Culture.Name == cultureName) ?? LanguageDictionary.NullDictionary);
        }

        /// <summary>
        /// Sets current language by language name.
        /// </summary>
        /// <param name="dictionary">Dictionary. Must be not null.</param>
        public void SetLanguage(LanguageDictionary dictionary)
        {
            var ctx = LanguageContext.Instance;
            // Setting the singleton's Dictionary changes the language for everything that reads
            // LanguageContext.Instance.
            ctx.Dictionary = dictionary ?? throw new ArgumentNullException(nameof(dictionary));
        }
        

        private void Initialize(string languageDirectoryPath)
        {
            if(languageDirectoryPath == null)
                throw new ArgumentNullException(nameof(languageDirectoryPath));

            // The outer catch covers directory errors, such as a missing folder, and leaves no
            // languages registered; the inner catch isolates a single bad file.
            try
            {
                m_trace.Info("Initializing localization...");

                foreach (var file in Directory.GetFiles(languageDirectoryPath, "*.xml"))
                {
                    try
                    {
                        var fileName = Path.GetFileName(file);

                        m_trace.Info("Parsing '" + fileName + "'...");
                        var dictionary = Parse(file);

                        // When two files declare the same culture, the first in Directory.GetFiles
                        // order wins. That order is not guaranteed, so only one file per culture
                        // gives a predictable result.
                        if (RegisteredDictionaries.ContainsKey(dictionary.Culture))
                        {
                            m_trace.Info("Language '" + fileName + "' was not initialized, because language with a same culture was already initialized.");
                            continue;
                        }

                        m_trace.Info("Language '" + dictionary.Name + "' (" + dictionary.Culture.Name + ") initialized.");

                        RegisteredDictionaries.Add(dictionary.Culture, dictionary);
                    }
                    catch (Exception e)
                    {
                        m_trace.Warn(e);
                    }
                }
            }
            catch (Exception e)
            {
                m_trace.Warn(e);
            }
        }
        
        private LanguageDictionary Parse(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException(nameof(filePath));

            var doc = XDocument.Load(filePath).Root;

            if (doc == null)
                throw new InvalidOperationException("Root not found!");

            // The root must be named Localization and needs non-empty Name and Culture attributes.
            // An unknown culture name makes GetCultureInfo throw, which rejects this file.
            if (doc.Name != "Localization")
                throw new XmlException("Invalid root element. Must be 'Localization'.");

            // Read attributes
            var name = GetAttribute(doc, "Name");
            var culture = CultureInfo.GetCultureInfo(GetAttribute(doc, "Culture"));

            var dict = new Dictionary<string,string>();
            foreach (var item in doc.Elements("String").ToList())
            {
                var key = GetAttribute(item, "Key");
                // A literal backslash-n in the attribute becomes a real newline. Duplicate keys do
                // not throw; the later String element overwrites the earlier one.
                var value = GetAttribute(item, "Value").Replace("\\n", "\n");

                dict[key] = value;
            }

            return new LanguageDictionary(name, culture, dict);
        }

        /// <summary>
        /// Treats a missing attribute and an empty one alike by throwing XmlException, so a single
        /// String element with an empty Value rejects the whole file.
        /// </summary>
        private string GetAttribute(XElement element, string attributeName)
        {
            if (element == null) 
                throw new ArgumentNullException(nameof(element));

            if (string.IsNullOrEmpty(attributeName)) 
                throw new ArgumentNullException(nameof(attributeName));

            var attr = element.Attribute(attributeName);

            if (attr == null || string.IsNullOrEmpty(attr.Value))
                throw new XmlException("Obligatory attribute '" + attributeName + "' is not specified.");

            return attr.Value;
        }


        private readonly Trace m_trace = new Trace("LanguageService");
    }
}
