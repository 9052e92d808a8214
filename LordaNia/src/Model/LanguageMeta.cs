namespace LordaNia.Model
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    ///     meta data of a langauge resourcedicionary
    /// </summary>
    [Serializable]
    // ReSharper disable once InconsistentNaming
    public class LanguageMeta
    {
        /// <summary>
        /// Null until LanguageName is set. Every culture-derived property returns null until then.
        /// </summary>
        private CultureInfo _cultureInfo = null;

        public LanguageMeta()
        {
        }

        /// <summary>
        ///     TWO-letter ISO 639-1 language name in lowercase (e.g. 'en', 'de')
        ///     Optional REGION-TAG, two-letter ISO 3166-1 subculture code in uppercase (e.g. 'en-US', 'de-AT', 'de-CH', or 'de-DE')
        /// </summary>
        public string LanguageName
        {
            get
            {
                if (this._cultureInfo != null) return this._cultureInfo.Name;
                return null;
            }
            set
            {
                // The CultureInfo constructor throws for an unknown tag. The getter returns the
                // normalized culture name, so "EN-us" reads back as "en-US".
                if (string.IsNullOrWhiteSpace(value)) throw new ArgumentNullException(nameof(this.LanguageName));
                this._cultureInfo = new CultureInfo(value);
            }
        }

        /// <summary>
        ///     The language display name of the LanguageName
        /// </summary>
        [XmlIgnore]
        public string DisplayName
        {
            get
            {
                if (this._cultureInfo != null) return this._cultureInfo.DisplayName;
                return null;
            }
        }

        /// <summary>
        ///     The language name of the LanguageName (always in English)
        /// </summary>
        [XmlIgnore]
        public string EnglishName
        {
            get
            {
                if (this._cultureInfo != null) return this._cultureInfo.EnglishName;
                return null;
            }
        }

        /// <summary>
        ///     The language name of the LanguageName (always in it's own language)
        /// </summary>
        [XmlIgnore]
        public string NativeName
        {
            get
            {
                if (this._cultureInfo != null) return this._cultureInfo.NativeName;
                return null;
            }
        }

        //METADATA
        /// <summary>
        ///     The display name of the translator and the language
        /// </summary>
        public string Translator { get; set; }

        /// <summary>
        ///     The version of the language
        /// </summary>
        /// <example> 0.07 </example>
        public float Version { get; set; }

        /// <summary>
        ///     The AssambeyName of the translated Assembly
        /// </summary>
        public string AssemblyName { get; set; }

        /// <summary>
        ///     The date of translation
        /// </summary>
        public DateTime? DateOfTranslation { get; set; }

        /// <summary>
        ///     The Filepath of the language file
        /// </summary>
        [XmlIgnore]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string FilePath { get; set; }

        /// <summary>
        ///     The filename of the language file on disk
        /// </summary>
        [XmlIgnore]
        public string FileName
        {
            get
            {
                // Null until FilePath is set.
                if (this.FilePath != null) return Path.GetFileName(this.FilePath);
                return null;
            }
        }

        /// <summary>
        ///     The culture info of the language
        /// </summary>
        [XmlIgnore]
        public CultureInfo CultureInfo => this._cultureInfo;

        //Define equals methods
        public override string ToString()
        {
            if (this._cultureInfo == null) return base.ToString();
            if (!string.IsNullOrWhiteSpace(this._cultureInfo.NativeName)) return this._cultureInfo.NativeName;
            if (!string.IsNullOrWhiteSpace(this._cultureInfo.DisplayName)) return this._cultureInfo.DisplayName;
            return this._cultureInfo.ToString();
        }

        /// <summary>
        /// Depends only on the culture, so metas for the same language in different assemblies
        /// share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            if (this._cultureInfo != null) return this._cultureInfo.GetHashCode();
            return 0;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            var local = obj as LanguageMeta;
            if (local == null) return false;
            // An empty AssemblyName on this side matches only an empty one on the other, while an
            // empty one on the other side also fails the Equals check below. Equality is therefore
            // not symmetric.
            if (string.IsNullOrEmpty(this.AssemblyName) && !string.IsNullOrEmpty(local.AssemblyName))
                return false; //If local assembly is not set but object assembly -> return false, thats right
            if (!string.IsNullOrEmpty(this.AssemblyName) && !this.AssemblyName.Equals(local.AssemblyName))
                return false; //If local assembly is set, but not equal to object assembly -> return false, thats right

            // Equal hashes stand for equal cultures here. Two metas with no culture both hash to 0
            // and compare equal.
            return obj.GetHashCode() == this.GetHashCode();
        }
    }
}
