/*
 * Every get and set finds its Param element through FindParam and Child, which walk from the root
 * to the section, then, for user settings, to the User element, and then to the named Param; reads
 * create nothing, while writes add what is missing before saving. The document is loaded on first
 * access or by LoadFile and then served from memory, so changes made to the file by others are not
 * seen until LoadFile runs again. Every method that touches the document holds _sync.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
namespace Daldenor.Jalsanor.JalsaNorParameters
{
    /// <summary>
    /// Settings kept in JalsaNorConfig.xml in the install path: the sections Behaviour, Debug and
    /// Users (a User element per Guid), each value a &lt;Param Name="…" Value="…"/&gt;. Values are
    /// written as invariant-culture text, and every change is saved at once.
    /// </summary>
    internal class ParamsFromFile : IParamsFromStore, IInitCulture
    {
        public const string FileName = "JalsaNorConfig.xml";
        private const string BehaviourSection = "Behaviour";
        private const string DebugSection = "Debug";
        private const string UsersSection = "Users";
        private const string UserElement = "User";
        private const string UserId = "Id";
        private const string ParamElement = "Param";
        private const string NameAttribute = "Name";
        private const string ValueAttribute = "Value";
        private const string DescriptionAttribute = "Description";

        private readonly object _sync = new object();
        private XDocument _document;

        /// <summary>
        /// Rebuilt on each use from JalsaNorParams.JalsaNorExecutionPath, so a changed install path
        /// moves later loads and saves.
        /// </summary>
        private static string FilePath => Path.Combine(JalsaNorParams.JalsaNorExecutionPath, FileName);

        /// <summary>
        /// Reads the file again; a missing or unreadable file reads as no values.
        /// </summary>
        public void LoadFile()
        {
            lock (_sync)
            {
                XDocument document = null;
                try
                {
                    if (File.Exists(FilePath))
                        document = XDocument.Load(FilePath);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"ParamsFromFile: {FilePath}: {ex.Message}");
                }
                // A failed load or a root-less document leaves an empty JalsaNorConfig root, so
                // reads give null, and the next Set saves this document, holding only the new
                // value, over the file.
                _document = document?.Root != null ? document : new XDocument(new XElement("JalsaNorConfig"));
            }
        }

        public string GetParameter(string valueName) => Get(BehaviourSection, null, valueName);

        public string GetUserParameter(Guid user, string valueName) => Get(UsersSection, user, valueName);

        public string GetDebugParameter(string valueName) => Get(DebugSection, null, valueName);

        public void SetParameter(string valueName, object value) => Set(BehaviourSection, null, valueName, value, null);

        public void SetUserParameter(Guid user, string valueName, object value) => Set(UsersSection, user, valueName, value, null);

        public void SetDebugParameter(string valueName, object value) => Set(DebugSection, null, valueName, value, null);

        /// <summary>
        /// Writes a behaviour value together with its description.
        /// </summary>
        public void UpdateParameter(string valueName, object value, string description) => Set(BehaviourSection, null, valueName, value, description);

        public void InitCultures(Action<string> initAction)
        {
            initAction(JalsaNorParams.Language);
        }

        private string Get(string section, Guid? user, string valueName)
        {
            lock (_sync)
            {
                // Null when the section, user, Param or its Value attribute is absent.
                return FindParam(section, user, valueName, false)?.Attribute(ValueAttribute)?.Value;
            }
        }

        private void Set(string section, Guid? user, string valueName, object value, string description)
        {
            lock (_sync)
            {
                var param = FindParam(section, user, valueName, true);
                param.SetAttributeValue(ValueAttribute, ToText(value));
                // A null description leaves an existing Description attribute as it is; only
                // UpdateParameter passes one.
                if (description != null)
                    param.SetAttributeValue(DescriptionAttribute, description);
                _document.Save(FilePath);
            }
        }

        private XElement FindParam(string section, Guid? user, string valueName, bool create)
        {
            // Covers callers that never called LoadFile; LoadFile takes _sync again, which works
            // because Monitor locks are reentrant on the holding thread.
            if (_document == null)
                LoadFile();

            var parent = Child(_document.Root, section, null, create);
            if (user.HasValue)
                parent = Child(parent, UserElement, user.Value.ToString(), create);

            return Child(parent, ParamElement, valueName, create);
        }

        /// <summary>
        /// The child element with that name (and key, where one is given), made when create is set.
        /// </summary>
        private static XElement Child(XElement parent, string name, string key, bool create)
        {
            if (parent == null)
                return null;

            // User elements are matched by their Id, holding the Guid's lower-case D form, and all
            // others by Name, ignoring case either way; a null key, as for sections, takes the
            // first element of that name, and among duplicates the first wins.
            string keyAttribute = name == UserElement ? UserId : NameAttribute;
            var child = parent.Elements(name).FirstOrDefault(e => key == null
                || string.Equals((string)e.Attribute(keyAttribute), key, StringComparison.OrdinalIgnoreCase));

            if (child == null && create)
            {
                child = new XElement(name);
                if (key != null)
                    child.SetAttributeValue(keyAttribute, key);
                parent.Add(child);
            }
            return child;
        }

        private static string ToText(object value)
        {
            // IFormattable values other than enums are written in the invariant culture, so 1.5 is
            // stored as "1.5" even where the thread culture writes "1,5"; anything else uses
            // ToString, and null becomes an empty string.
            return value is IFormattable formattable && !(value is Enum)
                ? formattable.ToString(null, CultureInfo.InvariantCulture)
                : value?.ToString() ?? string.Empty;
        }
    }
}
