/*
 * Holds one application setting as seven string properties that serialize under the same short
 * names, both as JSON properties and as XML attributes. Every setter raises the shared
 * AGPVars.IsDirty flag before storing. Any assignment therefore marks the shared state as changed,
 * even one that repeats the current value or one made by a serializer while reading. Setters turn
 * null or empty input into String.Empty, and the backing fields also start empty, so no getter
 * returns null.
 */
using Newtonsoft.Json;
using System;
using System.Xml.Serialization;

namespace DORLERO
{
    [Serializable] 
    public class AGPAppSetting
    {
        [JsonProperty("ID")]
        [XmlAttribute("ID")]
        public string AppSettingID 
        {
            get
            {
                return _AppSettingID;
            }
            set
            {
                AGPVars.IsDirty = true;
                _AppSettingID = String.IsNullOrEmpty(value) ? String.Empty : value;
            }
        }
        [JsonProperty("Name")]
        [XmlAttribute("Name")]
        public string AppSettingName
        {
            get
            {
                return _AppSettingName;
            }
            set
            {
                AGPVars.IsDirty = true;
                _AppSettingName = String.IsNullOrEmpty(value) ? String.Empty : value;
            }
        }
        [JsonProperty("Type")]
        [XmlAttribute("Type")]
        public string AppSettingType
        {
            get
            {
                return _AppSettingType;
            }
            set
            {
                AGPVars.IsDirty = true;
                _AppSettingType = String.IsNullOrEmpty(value) ? String.Empty : value;
            }
        }
        [JsonProperty("Values")]
        [XmlAttribute("Values")]
        public string AppSettingValues
        {
            get
            {
                return _AppSettingValues;
            }
            set
            {
                AGPVars.IsDirty = true;
                // Carriage returns and line feeds are removed rather than replaced, so the parts
                // run together: red, CR LF, blue is stored as redblue with no separator left
                // between them.
                _AppSettingValues = String.IsNullOrEmpty(value) ? String.Empty : value.Replace("\r", String.Empty).Replace("\n", String.Empty);
            }
        }
        [JsonProperty("DefaultValue")]
        [XmlAttribute("DefaultValue")]
        public string AppSettingDefaultValue
        {
            get
            {
                return _AppSettingDefaultValue;
            }
            set
            {
                AGPVars.IsDirty = true;
                // Applies the same CR and LF removal as AppSettingValues, so the default and the
                // values list are normalised the same way.
                _AppSettingDefaultValue = String.IsNullOrEmpty(value) ? String.Empty : value.Replace("\r", String.Empty).Replace("\n", String.Empty);
            }
        }
        [JsonProperty("Template")]
        [XmlAttribute("Template")]
        public string AppSettingTemplate
        {
            get
            {
                return _AppSettingTemplate;
            }
            set
            {
                AGPVars.IsDirty = true;
                _AppSettingTemplate = String.IsNullOrEmpty(value) ? String.Empty : value;
            }
        }
        [JsonProperty("Attributes")]
        [XmlAttribute("Attributes")]
        public string AppSettingAttributes
        {
            get
            {
                return _AppSettingAttributes;
            }
            set
            {
                AGPVars.IsDirty = true;
                _AppSettingAttributes = String.IsNullOrEmpty(value) ? String.Empty : value;
            }
        }
        /// <summary>
        /// Fields start as String.Empty, so a newly constructed setting reads as empty strings
        /// without any setter having run, and therefore without raising the dirty flag.
        /// </summary>
        private string _AppSettingID = String.Empty;
        private string _AppSettingName = String.Empty;
        private string _AppSettingType = String.Empty;
        private string _AppSettingValues = String.Empty;
        private string _AppSettingDefaultValue = String.Empty;
        private string _AppSettingTemplate = String.Empty;
        private string _AppSettingAttributes = String.Empty;
    }
}
