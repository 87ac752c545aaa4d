/*
 * Exposes one target's configuration attributes as typed properties, each getter and setter
 * reading or writing the base ConfigurationElement's value under a fixed attribute key. The key in
 * each ConfigurationProperty attribute and the key in the matching indexer call must be spelled
 * the same, since the indexer looks the value up by that string. Most properties hand values back
 * exactly as stored. The seven filter properties turn null into an empty string, MaxEntries turns
 * zero or negative counts into null, and CurrentEncoding goes through a nested converter that maps
 * between an Encoding and its web name. TargetConfigurationElementCollection creates these
 * elements and keys them by Name.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Text;

namespace KellermanSoftware.NetLoggingLibrary
{
    /// <summary>
    /// One configured target; it carries the settings for every kind of target, and each target
    /// reads only the ones it uses.
    /// </summary>
    public class TargetConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// TargetConfigurationElementCollection uses this value as the element key, and its
        /// GetElementByName and RemoveElement methods look targets up by it.
        /// </summary>
        [ConfigurationProperty("name")]
        public string Name
        {
            get { return (string)base["name"]; }
            set { base["name"] = value; }
        }

        [ConfigurationProperty("header")]
        public string Header
        {
            get { return (string)base["header"]; }
            set { base["header"] = value; }
        }

        [ConfigurationProperty("footer")]
        public string Footer
        {
            get { return (string)base["footer"]; }
            set { base["footer"] = value; }
        }

        /// <summary>
        /// Header, footer, message format and date format are plain strings returned exactly as
        /// stored; nothing here checks their syntax.
        /// </summary>
        [ConfigurationProperty("messageFormat")]
        public string MessageFormat
        {
            get { return (string)base["messageFormat"]; }
            set { base["messageFormat"] = value; }
        }

        [ConfigurationProperty("mode")]
        public LoggingMode Mode
        {
            get { return (LoggingMode)base["mode"]; }
            set { base["mode"] = value; }
        }

        [ConfigurationProperty("dateFormat")]
        public string DateFormat
        {
            get { return (string)base["dateFormat"]; }
            set { base["dateFormat"] = value; }
        }

        [ConfigurationProperty("minimumLevel")]
        public LoggingLevel MinimumLevel
        {
            get { return (LoggingLevel)base["minimumLevel"]; }
            set { base["minimumLevel"] = value; }
        }

        [ConfigurationProperty("assemblyNameFilter")]
        public string AssemblyNameFilter
        {
            // The filter getters turn a missing value into an empty string, and the setters ignore
            // null, so a filter is never null.
            get { return (base["assemblyNameFilter"] != null) ? (string)base["assemblyNameFilter"] : string.Empty; }
            // Assigning null does nothing and keeps the earlier filter. To clear a filter, assign
            // an empty string, which the getter then returns as it is.
            set { if (value != null) base["assemblyNameFilter"] = value; }
        }

        [ConfigurationProperty("namespaceFilter")]
        public string NamespaceFilter
        {
            get { return (base["namespaceFilter"] != null) ? (string)base["namespaceFilter"] : string.Empty; }
            set { if (value != null) base["namespaceFilter"] = value; }
        }

        [ConfigurationProperty("classNameFilter")]
        public string ClassNameFilter
        {
            get { return (base["classNameFilter"] != null) ? (string)base["classNameFilter"] : string.Empty; }
            set { if (value != null) base["classNameFilter"] = value; }
        }

        [ConfigurationProperty("methodNameFilter")]
        public string MethodNameFilter
        {
            get { return (base["methodNameFilter"] != null) ? (string)base["methodNameFilter"] : string.Empty; }
            set { if (value != null) base["methodNameFilter"] = value; }
        }

        [ConfigurationProperty("threadNameFilter")]
        public string ThreadNameFilter
        {
            get { return (base["threadNameFilter"] != null) ? (string)base["threadNameFilter"] : string.Empty; }
            set { if (value != null) base["threadNameFilter"] = value; }
        }

        [ConfigurationProperty("userNameFilter")]
        public string UserNameFilter
        {
            get { return (base["userNameFilter"] != null) ? (string)base["userNameFilter"] : string.Empty; }
            set { if (value != null) base["userNameFilter"] = value; }
        }

        [ConfigurationProperty("machineNameFilter")]
        public string MachineNameFilter
        {
            get { return (base["machineNameFilter"] != null) ? (string)base["machineNameFilter"] : string.Empty; }
            set { if (value != null) base["machineNameFilter"] = value; }
        }

        [ConfigurationProperty("connectionString")]
        public string ConnectionString
        {
            get { return (string)base["connectionString"]; }
            set { base["connectionString"] = value; }
        }

        [ConfigurationProperty("maxEntries")]
        public int? MaxEntries
        {
            get
            {
                // No value, zero or any negative value means no limit and comes back as null.
                var value = (int?)base["maxEntries"];
                // The lifted comparison is false for null, so a missing value falls through to
                // return null, as 0 and negative values do. For example, 250 comes back as 250,
                // while 0 or -5 gives null.
                if (value > 0)
                {
                    return value;
                }

                return null;
            }
            // Stores the value unchanged, so writing 0 or -5 keeps that number in the element even
            // though the getter then reports null.
            set { base["maxEntries"] = value; }
        }

        /// <summary>
        /// The mail settings from here through Password are plain strings; the addresses in
        /// ToEmail, Cc and Bcc are not split or validated in this class.
        /// </summary>
        [ConfigurationProperty("fromEmail")]
        public string FromEmail
        {
            get { return (string)base["fromEmail"]; }
            set { base["fromEmail"] = value; }
        }

        [ConfigurationProperty("toEmail")]
        public string ToEmail
        {
            get { return (string)base["toEmail"]; }
            set { base["toEmail"] = value; }
        }

        [ConfigurationProperty("bcc")]
        public string Bcc
        {
            get { return (string)base["bcc"]; }
            set { base["bcc"] = value; }
        }

        [ConfigurationProperty("cc")]
        public string Cc
        {
            get { return (string)base["cc"]; }
            set { base["cc"] = value; }
        }

        [ConfigurationProperty("subject")]
        public string Subject
        {
            get { return (string)base["subject"]; }
            set { base["subject"] = value; }
        }

        [ConfigurationProperty("body")]
        public string Body
        {
            get { return (string)base["body"]; }
            set { base["body"] = value; }
        }

        [ConfigurationProperty("isBodyHtml")]
        public bool IsBodyHtml
        {
            get { return (bool)base["isBodyHtml"]; }
            set { base["isBodyHtml"] = value; }
        }

        [ConfigurationProperty("smtpServer")]
        public string SmtpServer
        {
            get { return (string)base["smtpServer"]; }
            set { base["smtpServer"] = value; }
        }

        [ConfigurationProperty("smtpPort")]
        public int SmtpPort
        {
            // Read back as stored, with no range check on the port number.
            get { return (int)base["smtpPort"]; }
            set { base["smtpPort"] = value; }
        }

        [ConfigurationProperty("userName")]
        public string UserName
        {
            get { return (string)base["userName"]; }
            set { base["userName"] = value; }
        }

        [ConfigurationProperty("password")]
        public string Password
        {
            get { return (string)base["password"]; }
            set { base["password"] = value; }
        }

        [ConfigurationProperty("tableName")]
        public string TableName
        {
            get { return (string)base["tableName"]; }
            set { base["tableName"] = value; }
        }

        [ConfigurationProperty("maxLogEntries")]
        public int MaxLogEntries
        {
            // Unlike MaxEntries, this count is a plain int returned as stored, with no mapping of
            // zero or negative values to null.
            get { return (int)base["maxLogEntries"]; }
            set { base["maxLogEntries"] = value; }
        }

        [ConfigurationProperty("fileRollingStyle")]
        public RollingStyle FileRollingStyle
        {
            get { return (RollingStyle)base["fileRollingStyle"]; }
            set { base["fileRollingStyle"] = value; }
        }

        [ConfigurationProperty("fileRollingMaxArchiveFiles")]
        public int FileRollingMaxArchiveFiles
        {
            // Returned as stored with no range check; what a zero or negative archive count or
            // size means is left to the code that reads these values.
            get { return (int)base["fileRollingMaxArchiveFiles"]; }
            set { base["fileRollingMaxArchiveFiles"] = value; }
        }

        [ConfigurationProperty("fileRollingMaxSize")]
        public int FileRollingMaxSize
        {
            get { return (int)base["fileRollingMaxSize"]; }
            set { base["fileRollingMaxSize"] = value; }
        }

        /// <summary>
        /// Daily is the only rolling setting given an explicit default.
        /// </summary>
        [ConfigurationProperty("fileRollingTimePeriod", DefaultValue = RollingTimePeriod.Daily)]
        public RollingTimePeriod FileRollingTimePeriod
        {
            // When the attribute is omitted, the declared DefaultValue makes this getter return
            // Daily.
            get { return (RollingTimePeriod)base["fileRollingTimePeriod"]; }
            set { base["fileRollingTimePeriod"] = value; }
        }

        [ConfigurationProperty("logFilePath")]
        public string LogFilePath
        {
            get { return (string)base["logFilePath"]; }
            set { base["logFilePath"] = value; }
        }

        [ConfigurationProperty("storedProcedureName")]
        public string StoredProcedureName
        {
            get { return (string)base["storedProcedureName"]; }
            set { base["storedProcedureName"] = value; }
        }

        [ConfigurationProperty("address")]
        public string Address
        {
            get { return (string)base["address"]; }
            set { base["address"] = value; }
        }

        /// <summary>
        /// Unlike the other keys, this attribute name starts with a capital letter and must be
        /// written that way in configuration.
        /// </summary>
        [ConfigurationProperty("NetworkType")]
        public NetworkType NetworkType
        {
            // The indexer key repeats the capitalised spelling, so the attribute name and this key
            // must change together.
            get { return (NetworkType)base["NetworkType"]; }
            set { base["NetworkType"] = value; }
        }

        [ConfigurationProperty("eventLogName")]
        public string EventLogName
        {
            get { return (string)base["eventLogName"]; }
            set { base["eventLogName"] = value; }
        }

        [ConfigurationProperty("eventLogSource")]
        public string EventLogSource
        {
            get { return (string)base["eventLogSource"]; }
            set { base["eventLogSource"] = value; }
        }

        [ConfigurationProperty("queue")]
        public string Queue
        {
            get { return (string)base["queue"]; }
            set { base["queue"] = value; }
        }

        [ConfigurationProperty("messageLabel")]
        public string MessageLabel
        {
            get { return (string)base["messageLabel"]; }
            set { base["messageLabel"] = value; }
        }

        [ConfigurationProperty("createNewQueue")]
        public bool CreateNewQueue
        {
            get { return (bool)base["createNewQueue"]; }
            set { base["createNewQueue"] = value; }
        }

        [ConfigurationProperty("url")]
        public string Url
        {
            get { return (string)base["url"]; }
            set { base["url"] = value; }
        }

        [ConfigurationProperty("counterName")]
        public string CounterName
        {
            get { return (string)base["counterName"]; }
            set { base["counterName"] = value; }
        }

        [ConfigurationProperty("instance")]
        public string Instance
        {
            get { return (string)base["instance"]; }
            set { base["instance"] = value; }
        }

        [ConfigurationProperty("category")]
        public string Category
        {
            get { return (string)base["category"]; }
            set { base["category"] = value; }
        }

        [ConfigurationProperty("currentIpAddress")]
        public string CurrentIpAddress
        {
            get { return (string)base["currentIpAddress"]; }
            set { base["currentIpAddress"] = value; }
        }

        [ConfigurationProperty("port")]
        public int Port
        {
            // Kept apart from SmtpPort; it is also a plain int read back as stored, with no range
            // check.
            get { return (int)base["port"]; }
            set { base["port"] = value; }
        }

        [ConfigurationProperty("uri")]
        public string Uri
        {
            get { return (string)base["uri"]; }
            set { base["uri"] = value; }
        }

        [ConfigurationProperty("isSoap11Request")]
        public bool IsSoap11Request
        {
            get { return (bool)base["isSoap11Request"]; }
            set { base["isSoap11Request"] = value; }
        }

        [ConfigurationProperty("webMethodName")]
        public string WebMethodName
        {
            get { return (string)base["webMethodName"]; }
            set { base["webMethodName"] = value; }
        }

        [ConfigurationProperty("namespace")]
        public string Namespace
        {
            get { return (string)base["namespace"]; }
            set { base["namespace"] = value; }
        }

        [ConfigurationProperty("currentEncoding")]
        [System.ComponentModel.TypeConverter(typeof(EncodingConverter))]
        public Encoding CurrentEncoding
        {
            // The TypeConverter attribute on this property lets configuration text such as utf-8
            // arrive here as an Encoding, so the cast does not act on the raw string.
            get { return (Encoding)base["currentEncoding"]; }
            set { base["currentEncoding"] = value; }
        }

        /// <summary>
        /// Stores an encoding by its web name, so that a saved currentEncoding can be read back.
        /// </summary>
        private class EncodingConverter : ConfigurationConverterBase
        {
            public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
            {
                // Returns the web name whatever destinationType asks for, so Encoding.UTF8 becomes
                // "utf-8". The value must be a non-null Encoding for the cast and the property
                // read to succeed.
                return ((Encoding)value).WebName;
            }

            public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
            {
                // Encoding.GetEncoding resolves the stored name back to an encoding, so "utf-8"
                // yields UTF-8 again. A name it does not recognise makes it throw an
                // ArgumentException.
                return Encoding.GetEncoding((string)value);
            }
        }
    }
}
