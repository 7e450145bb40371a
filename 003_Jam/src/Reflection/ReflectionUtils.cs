/*
 * Deep cloning, XML and binary serialization, setting and reading members by name, shallow field
 * copying, type discovery in assemblies and adding settings properties at run time. XML work
 * shares m_CloneSerializers, one cache of XmlSerializer instances keyed by the type's full name
 * plus any extra types. A serializer registered or built once is then reused by Clone,
 * GetXmlSerializer, GetCloneSerializer and the WithOverrides methods. The name-based getter and
 * setter try public properties before public methods, and both use one matcher that compares exact
 * run-time types. Settings must be assigned before CreateAndAddSetting runs, and the Windows Forms
 * setters move the assignment onto the control's thread when needed.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Jam.Configuration;
using Jam.ExtensionMethods;
using System.Configuration;


namespace Jam.Reflection
{
    public static class ReflectionUtils
    {
        /// <summary>
        /// Lock taken by GetXmlSerializer around its lookup and insert in m_CloneSerializers.
        /// </summary>
        private static readonly object s_syncObj = new object();
        /// <summary>
        /// Maps a key from nm_GetKeyFromTypeForSerializer to an XmlSerializer; entries are added
        /// and never removed, so the first serializer stored under a key is the one every later
        /// lookup gets.
        /// </summary>
        private static readonly Hashtable m_CloneSerializers = new Hashtable();

        private static ApplicationSettingsBase _settingse;
        private static ApplicationSettingsBase _settingsu;
        public static ApplicationSettingsBase Settings
        {
            get { return _settingsu; }
            set { _settingsu = value; }
        }

        /// <summary>
        /// Returns _settingse when it has been set, otherwise falls back to Settings, so it is null
        /// only when both are unset.
        /// </summary>
        public static ApplicationSettingsBase UserSettings
        {
            get { return _settingse ?? Settings; }
            set { _settingse = value; }
        }

        /// <summary>
        /// Registers under the key for the type alone, so it is what GetCloneSerializer(pType) and
        /// GetXmlSerializer with no extra types return later. If a serializer already exists for
        /// that key, the existing one is kept and false is returned.
        /// </summary>
        public static bool AddCloneSerializer(XmlSerializer pSerializer, System.Type pType)
        {
            object key = nm_GetKeyFromTypeForSerializer(pType);
            
            if (m_CloneSerializers.ContainsKey(key))
                return false;

            m_CloneSerializers.Add(key, pSerializer);
            return true;
        }

        /// <summary>
        /// Deep copy by a BinaryFormatter round trip, so every object in the graph must be
        /// serializable for binary formatting; the Clone streaming context is passed to any
        /// serialization callbacks.
        /// </summary>
        public static T Clone<T>(T pItem)
        {
            using (MemoryStream ms_Mem = new MemoryStream())
            {
                var ln_Formatter = new BinaryFormatter(null, new StreamingContext(StreamingContextStates.Clone));
                ln_Formatter.Serialize(ms_Mem, pItem);
                // Rewinds to the start of what Serialize just wrote; without it Deserialize would
                // read from the end of the stream.
                ms_Mem.Position = 0;
                return (T)ln_Formatter.Deserialize(ms_Mem);
            }
        }

        /// <summary>
        /// Clone the specified item.
        /// </summary>
        /// <param name="pItem">The item that you wish to deep-clone.</param>
        /// <param name="pExtraTypes">A <see cref="List{Type}"/> of extra types to pass to the deserializer.</param>
        /// <returns>An object that is a deep-clone of the current <paramref name="pItem"/> instance.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static T Clone<T>(T pItem, List<System.Type> pExtraTypes)
        {
            // A null list is passed on as a null array, which the key builder and GetXmlSerializer
            // treat the same as an empty one.
            return Clone(pItem, pExtraTypes != null ? pExtraTypes.ToArray() : null);
        }

        /// <summary>
        /// Clone the specified item.
        /// </summary>
        /// <param name="pItem">The item that you wish to deep-clone.</param>
        /// <param name="pExtraTypes">An array of extra types to pass to the deserializer.</param>
        /// <returns>An object that is a deep-clone of the current <paramref name="pItem"/> instance.</returns>
        public static T Clone<T>(T pItem, System.Type[] pExtraTypes)
        {
            // Uses the run-time type of pItem, so a derived object is cloned as itself rather than
            // as T; pItem therefore must not be null.
            var ln_Serializer = GetXmlSerializer(pItem.GetType(), pExtraTypes);
            using (MemoryStream ms_Mem = new MemoryStream())
            using (var xmlTextWriter = new XmlTextWriter(ms_Mem, Encoding.UTF8))
            {
                ln_Serializer.Serialize(xmlTextWriter, pItem);   
                // Reading starts at the beginning of the XML that was just written into the same
                // stream.
                ms_Mem.Position = 0;
                using (XmlTextReader xmlTextReader = new XmlTextReader(ms_Mem))
                    return (T)ln_Serializer.Deserialize(xmlTextReader);
            }
        }

        public static SettingsProperty CreateAndAddSetting(string pSettingName, System.Type pSettingType, SettingsBase pSettings)
        {
            return ReflectionUtils.CreateAndAddSetting(pSettingName, pSettingType, false, pSettings);
        }

        /// <summary>
        /// Settings must be set even though the property is added to pSettings. The provider is
        /// reused when pSettings already holds one of the needed class and is created and added
        /// otherwise, so repeated calls share a single provider per kind.
        /// </summary>
        public static SettingsProperty CreateAndAddSetting(string pSettingName, System.Type pSettingType, bool pIsMachineSetting, SettingsBase pSettings)
        {
            if (Settings == null)
                throw new System.MemberAccessException(@"The property ""Settings"" has not been set at reflectionutils");

            SettingsProvider settingsProvider = null;
            if (pIsMachineSetting)
            {
                settingsProvider = pSettings.Providers.OfType<XmlMachineFileSettingsProviderEx>().FirstOrDefault();
                if (settingsProvider == null)
                {
                    settingsProvider = new XmlMachineFileSettingsProviderEx();
                    pSettings.Providers.Add(settingsProvider);
                }
            }
            else
            {
                settingsProvider = pSettings.Providers.OfType<XmlFileSettingsProviderEx>().FirstOrDefault();
                if (settingsProvider == null)
                {
                    settingsProvider = new XmlFileSettingsProviderEx();
                    pSettings.Providers.Add(settingsProvider);
                }
            }
            
            // The property is always serialized as XML and marked user-scoped; the machine flag
            // only decides which provider it is given.
            SettingsProperty property = new SettingsProperty(pSettingName);
            property.PropertyType = pSettingType;
            property.SerializeAs = SettingsSerializeAs.Xml;
            property.Attributes.Add(typeof(global::System.Configuration.UserScopedSettingAttribute), new UserScopedSettingAttribute());
            property.Provider = settingsProvider;
            pSettings.Properties.Add(property);
            return property;
        }

        /// <summary>
        /// Looks for a parameterless constructor, public or non-public, so a class with only a
        /// private default constructor can still be created.
        /// </summary>
        public static object CreateInstanceOfType(System.Type pType)
        {
            var pConstructorInfo = pType.GetConstructor(
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, Type.EmptyTypes, null);

            return pConstructorInfo.Invoke(new object[] { });
        }

        /// <summary>
        /// Only a public parameterless constructor is accepted; if none exists an
        /// InvalidOperationException names the type.
        /// </summary>
        public static T CreateInstanceOfType<T>(System.Type type) where T : class
        {
            var constructor = type.GetConstructor(new Type[0]);
            if (constructor == null)
            {
                throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                    "The constructor for {0} does not exist.", type));
            }
            // The as-cast yields null when the created object is not a T, rather than throwing.
            return constructor.Invoke(new object[0]) as T;
        }

        /// <summary>
        /// Reverses SerializeAsBinary: decodes the base-64 text, then deserializes; text that is
        /// not valid base-64 fails in Convert.FromBase64String with a FormatException.
        /// </summary>
        public static object DeserializeFromBinary(string pItem)
        {
            using (MemoryStream ms_Mem = new MemoryStream(Convert.FromBase64String(pItem)))
            {
                var ln_Formatter = new BinaryFormatter(null, new StreamingContext(StreamingContextStates.Clone));
                return ln_Formatter.Deserialize(ms_Mem);
            }
        }

        /// <summary>
        /// Encodes the XML text as UTF-8 bytes and hands them, with the extra types as an array or
        /// null, to Utils.Converting.ByteArrayToObject.
        /// </summary>
        public static T DeserializeFromXML<T>(string pSerializedObject, List<System.Type> pExtraTypes)
        {
            return Utils.Converting.ByteArrayToObject<T>(System.Text.Encoding.UTF8.GetBytes(pSerializedObject), pExtraTypes != null ? pExtraTypes.ToArray() : null);
        }

        public static T DeserializeFromXML<T>(string pSerializedObject)
        {
            return ReflectionUtils.DeserializeFromXML<T>(pSerializedObject, null);
        }

        public static object DeserializeFromXMLWithOverrides(string pItem, System.Type pType, List<System.Type> pExtraTypes, XmlAttributeOverrides pOverrides, Encoding pEncoding)
        {
            // The key is built from pType and the extra types, so a serializer already cached for
            // that key is used and pOverrides is then ignored.
            var ln_Key = nm_GetKeyFromTypeForSerializer(pType, pExtraTypes?.ToArray());
            var ln_Serializer = (XmlSerializer)m_CloneSerializers[ln_Key];
            using (MemoryStream ms_Mem = new MemoryStream(pEncoding.GetBytes(pItem)))
            {
                if (ln_Serializer == null)
                {
                    // On a cache miss pExtraTypes is turned into an array, so it must not be null
                    // here even when there are no extra types.
                    if (pOverrides != null)
                        ln_Serializer = new XmlSerializer(pType, pOverrides, pExtraTypes.ToArray(), null, null);
                    else
                        ln_Serializer = new XmlSerializer(pType, pExtraTypes.ToArray());
                    // The new serializer, overrides included, is cached under the key, and later
                    // calls with the same type and extra types get it whatever overrides they
                    // pass.
                    m_CloneSerializers.Add(ln_Key, ln_Serializer);
                }

                using (XmlTextReader xmlTextReader = new XmlTextReader(ms_Mem))
                    return ln_Serializer.Deserialize(xmlTextReader);

            }
        }

        /// <summary>
        /// Same as the overload above, with the text turned into bytes as UTF-8.
        /// </summary>
        public static object DeserializeFromXMLWithOverrides(string pItem, System.Type pType, List<System.Type> pExtraTypes, XmlAttributeOverrides pOverrides)
        {
            return ReflectionUtils.DeserializeFromXMLWithOverrides(pItem, pType, pExtraTypes, pOverrides, System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// Creates an object of the same run-time type through its public parameterless
        /// constructor, then copies every non-delegate field into it; reference fields end up
        /// shared between the two objects.
        /// </summary>
        public static T DuplicateObject<T>(T obj) where T : class
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            var copy = CreateInstanceOfType<T>(obj.GetType());
            ShallowCopyObject(obj, copy);
            return copy;
        }

        public static T GetAttribute<T>(ICustomAttributeProvider pCustomAttributeProvider) where T : Attribute
        {
            return GetAttribute<T>(pCustomAttributeProvider, false);
        }

        /// <summary>
        /// GetCustomAttributes also returns attributes derived from T, so the first match may be a
        /// subclass of T; null means none was found.
        /// </summary>
        public static T GetAttribute<T>(this ICustomAttributeProvider pCustomAttributeProvider, bool pInherited) where T : Attribute
        {
            var lp_Attributes = pCustomAttributeProvider.GetCustomAttributes(typeof(T), pInherited);
            if (lp_Attributes.Length > 0)
                return (T)lp_Attributes[0];
            return null;
        }

        public static T GetAttributeFromProperty<T>(System.Type pType, string pGetterOrSetterName) where T : System.Attribute
        {
            if (!string.IsNullOrEmpty(pGetterOrSetterName))
            {
                // Accepts an accessor name as well as a property name, case-insensitively:
                // "get_Color" or "SET_Color" both become "Color".
                if (pGetterOrSetterName.StartsWith("get_", StringComparison.OrdinalIgnoreCase) || pGetterOrSetterName.StartsWith("set_", StringComparison.OrdinalIgnoreCase))
                    pGetterOrSetterName = pGetterOrSetterName.Remove(0, 4);
            }

            // Only a public property of that exact name is looked up.
            return GetAttribute<T>(pType.GetProperty(pGetterOrSetterName));
        }

        /// <summary>
        /// Looks up the key for the type alone, so it also returns a serializer that
        /// GetXmlSerializer built with no extra types; null when none is cached.
        /// </summary>
        public static XmlSerializer GetCloneSerializer(System.Type pType)
        {
            object key = nm_GetKeyFromTypeForSerializer(pType);

            if (m_CloneSerializers.ContainsKey(key))
                return (XmlSerializer)m_CloneSerializers[key];

            return null;
        }

        /// <summary>
        /// Public properties are tried before public methods. For a property, p_Parameters are the
        /// indexer arguments checked against the getter's parameters; for a method, they are its
        /// arguments. Types must match exactly, so a string argument does not match an object
        /// parameter. Example: GetFromObject(list, "Count") passes an empty array, the getter takes
        /// no parameters, and the property value is returned.
        /// </summary>
        public static object GetFromObject(object p_Value, string p_PropOrMethName, params object[] p_Parameters)
        {
            if (p_Value == null)
                throw new ArgumentNullException("p_Value");
            if (string.IsNullOrEmpty(p_PropOrMethName))
                throw new ArgumentNullException("p_PropOrMethName");

            var t = p_Value.GetType();
            int i;

            var properties = t.GetProperties();
            for (i = 0; i < properties.Length; i++)
            {
                var propertyInfo = properties[i];
                if (propertyInfo.Name == p_PropOrMethName)
                {
                    if (nm_MethodOwnInfoMatchesParameters(null, p_Parameters, propertyInfo.GetGetMethod().GetParameters()))
                        return propertyInfo.GetValue(p_Value, p_Parameters);
                }
            }


            var methods = t.GetMethods();
            for (i = 0; i < methods.Length; i++)
            {
                var methodInfo = methods[i];
                if (methodInfo.Name != p_PropOrMethName)
                    continue;
                if (nm_MethodOwnInfoMatchesParameters(null, p_Parameters, methodInfo.GetParameters()))
                    return methodInfo.Invoke(p_Value, p_Parameters);
            }

            // Null both when no member matched and when the matched member returned null.
            return null;
        }

        /// <summary>
        /// Returns the concrete types in p_asm that derive from p_t or implement an interface named
        /// like p_t. GetInterface matches the simple name, so an interface of that name from
        /// another namespace also counts. Abstract types, and so all interfaces, are left out.
        /// </summary>
        public static System.Type[] GetNonAbstractTypes(System.Type p_t, System.Reflection.Assembly p_asm)
        {
            List<System.Type> typerep;
            typerep = new List<System.Type>();

            System.Type[] pType;
            try
            {
                pType = p_asm.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Mono cannot load the types that derive from WPF types; the others are used.
                pType = e.Types.Where(t => t != null).ToArray();
            }
            for (var i = 0; i < pType.Length; i++)
            {
                var ltype = pType[i];
                if (((false == ltype.IsSubclassOf(p_t)) && (ltype.GetInterface(p_t.Name) == null))
                    || ltype.IsAbstract)
                    continue;
                typerep.Add(ltype);
            }

            return typerep.ToArray();
        }

        /// <summary>
        /// Reads the default from Settings, not from UserSettings.
        /// </summary>
        public static string GetSettingsDefaultValue(string pPropertyName)
        {
            return GetSettingsDefaultValue(Settings, pPropertyName);
        }

        /// <summary>
        /// Reads the DefaultSettingValueAttribute of the named property on the settings object's
        /// run-time type and returns its string value, or null when the attribute is absent.
        /// </summary>
        public static string GetSettingsDefaultValue(SettingsBase pSettings, string pPropertyName)
        {
            var dflt = GetAttributeFromProperty<DefaultSettingValueAttribute>(pSettings.GetType(), pPropertyName);
            if (dflt != null)
                return dflt.Value;
            return null;
        }

        public static XmlSerializer GetXmlSerializer(this System.Type pType)
        {
            return GetXmlSerializer(pType, null);
        }

        /// <summary>
        /// Lookup and creation happen under s_syncObj, so two threads asking for the same key get
        /// one shared serializer. A null and an empty extras array give the same key and both build
        /// XmlSerializer(pType).
        /// </summary>
        public static XmlSerializer GetXmlSerializer(System.Type pType, System.Type[] pExtraTypes)
        {
            XmlSerializer xmlSerializer;

            lock (s_syncObj)
            {
                // Example: typeof(A.Shape) with [typeof(A.Circle)] gives the key
                // "A.Shape|A.Circle"; listing the extra types in another order gives another key
                // and another serializer.
                var key = nm_GetKeyFromTypeForSerializer(pType, pExtraTypes);
                xmlSerializer = (XmlSerializer)m_CloneSerializers[key];
                if (xmlSerializer == null)
                {
                    if (pExtraTypes == null || pExtraTypes.Length == 0)
                        xmlSerializer = new XmlSerializer(pType);
                    else
                        xmlSerializer = new XmlSerializer(pType, pExtraTypes);

                    m_CloneSerializers.Add(key, xmlSerializer);
                }
            }
            return xmlSerializer;
        }

        /// <summary>
        /// A member without a BrowsableAttribute counts as browsable.
        /// </summary>
        public static bool IsBrowsable(this ICustomAttributeProvider pCustomAttributeProvider)
        {
            var lp_Attribute = GetAttribute<BrowsableAttribute>(pCustomAttributeProvider);
            if (lp_Attribute != null)
                return lp_Attribute.Browsable;
            return true;
        }

        /// <summary>
        /// Only XmlIgnoreAttribute is checked; any member without it counts as serializable.
        /// </summary>
        public static bool IsSerializable(this ICustomAttributeProvider pCustomAttributeProvider)
        {
            if (GetAttribute<XmlIgnoreAttribute>(pCustomAttributeProvider) == null)
                return true;
            return false;
        }

        /// <summary>
        /// BinaryFormatter output as base-64 text, the form DeserializeFromBinary reads; ToArray
        /// copies the whole buffer no matter where Position stands.
        /// </summary>
        public static string SerializeAsBinary(object pItem)
        {
            using (MemoryStream ms_Mem = new MemoryStream())
            {
                var ln_Formatter = new BinaryFormatter(null, new StreamingContext(StreamingContextStates.Clone));
                ln_Formatter.Serialize(ms_Mem, pItem);
                return Convert.ToBase64String(ms_Mem.ToArray());

            }
        }

        public static string SerializeAsXML(object pItem)
        {
            return SerializeAsXML(pItem, null);
        }

        /// <summary>
        /// Turns the bytes from Utils.Converting.ObjectToByteArray back into text by reading them
        /// as UTF-8.
        /// </summary>
        public static string SerializeAsXML(this object pItem, List<System.Type> pExtraTypes)
        {
            var serializedObject = Utils.Converting.ObjectToByteArray(pItem, pExtraTypes != null ? pExtraTypes.ToArray() : null);
            return Encoding.UTF8.GetString(serializedObject);
        }

        public static string SerializeAsXMLWithOverrides(object pItem, System.Type pType, List<System.Type> pExtraTypes, XmlAttributeOverrides pOverrides)
        {
            // The cache key uses the run-time type of pItem while a new serializer is built for
            // pType, so a later call for an object of the same run-time type reuses this
            // serializer whatever pType and overrides it passes.
            var key = nm_GetKeyFromTypeForSerializer(pItem.GetType(), pExtraTypes?.ToArray());
            var serializer = (XmlSerializer)m_CloneSerializers[key];
            using (MemoryStream ms_Mem = new MemoryStream())
            {
                // On a miss pExtraTypes is turned into an array, so it must not be null.
                if (serializer == null)
                {
                    if (pOverrides != null)
                        serializer = new XmlSerializer(pType, pOverrides, pExtraTypes.ToArray(), null, null);
                    else
                        serializer = new XmlSerializer(pType, pExtraTypes.ToArray());
                    m_CloneSerializers.Add(key, serializer);
                }

                serializer.Serialize(ms_Mem, pItem);
                // The serializer's output bytes are turned into the returned string by reading
                // them as UTF-8.
                return Encoding.UTF8.GetString(ms_Mem.ToArray());

            }
        }

        /// <summary>
        /// Sets the property of the control, on the control's thread.
        /// </summary>
        public static void SetObjectToControl(System.Windows.Forms.Control pControl, string pPropertyName, object pValue)
        {
            SetObjectWithSubObjectToControl(pControl, pControl, pPropertyName, pValue);
        }

        /// <summary>
        /// Sets the property of an object that belongs to the control (an item, a child control), on
        /// the control's thread.
        /// </summary>
        public static void SetObjectWithSubObjectToControl(System.Windows.Forms.Control pControl, object pSubObject, string pPropertyName, object pValue)
        {
            // Invoke blocks until the delegate has run on the thread that owns the control's
            // handle, so the value is set once this call returns; the bool from SetOnObject is
            // discarded.
            if (pControl.InvokeRequired)
            {
                pControl.Invoke(new System.Windows.Forms.MethodInvoker(() => SetOnObject(pSubObject, pPropertyName, pValue)));
            }
            else
            {
                SetOnObject(pSubObject, pPropertyName, pValue);
            }
        }

        /// <summary>
        /// Public properties first, matching the value and p_Parameters against the setter, whose
        /// last parameter is the value. Example: setting "Text" to "abc" matches set_Text(string),
        /// since position 0 is the last parameter and the types are equal. A null value skips the
        /// type check, so null can be assigned. Returns false when no member matched.
        /// </summary>
        public static bool SetOnObject(object p_Value, string p_PropOrMethName, object pValueOrReturnValue, params object[] p_Parameters)
        {
            if (p_Value == null)
                throw new ArgumentNullException("p_Value");
            if (string.IsNullOrEmpty(p_PropOrMethName))
                throw new ArgumentNullException("p_PropOrMethName");

            var t = p_Value.GetType();
            int i;

            var properties = t.GetProperties();
            for (i = 0; i < properties.Length; i++)
            {
                var lp_ProperInfo = properties[i];
                if (lp_ProperInfo.Name == p_PropOrMethName)
                {
                    // The matcher reads the setter's final parameter as the value and any earlier
                    // ones as indexer arguments.
                    if (nm_MethodOwnInfoMatchesParameters(pValueOrReturnValue, p_Parameters, lp_ProperInfo.GetSetMethod().GetParameters()))
                    {
                        lp_ProperInfo.SetValue(p_Value, pValueOrReturnValue, p_Parameters);
                        return true;
                    }
                }
            }


            var methods = t.GetMethods();
            for (i = 0; i < methods.Length; i++)
            {
                var methodInfo = methods[i];
                if (methodInfo.Name != p_PropOrMethName)
                    continue;
                if (!nm_MethodOwnInfoMatchesParameters(pValueOrReturnValue, p_Parameters, methodInfo.GetParameters()))
                    continue;
                // The value goes in the last parameter, as the match above expects it.
                methodInfo.Invoke(p_Value, pValueOrReturnValue != null ? (p_Parameters ?? new object[0]).Concat(new[] { pValueOrReturnValue }).ToArray() : p_Parameters);
                return true;
            }

            // Nothing matched, so no property was written and no method was called.
            return false;
        }

        /// <summary>
        /// A member with no parameters matches only when there is no value and no argument. When
        /// the value is not null, the last parameter must have exactly its run-time type. Other
        /// parameters are compared by position with p_Parameters using exact run-time type
        /// equality, and are not checked at all when no arguments were given.
        /// </summary>
        private static bool nm_MethodOwnInfoMatchesParameters(Object pValueOrReturnValue, object[] p_Parameters, ParameterInfo[] methodParameters)
        {
            if (methodParameters.Length == 0)
            {
                if (pValueOrReturnValue != null)
                    return false;
                if (p_Parameters != null && p_Parameters.Length != 0)
                    return false;
            }

            var ln_MethodParameters = methodParameters;
            for (var i = 0; i < ln_MethodParameters.Length; i++)
            {
                var pi = ln_MethodParameters[i];
                // The value sits in the last parameter, so it is checked before that parameter is
                // compared with p_Parameters.
                if (pValueOrReturnValue != null && pi.Position == (methodParameters.Length - 1))
                {
                    if (pi.ParameterType != pValueOrReturnValue.GetType())
                        return false;
                    continue;
                }

                // Else if it's another parameter...
                if (p_Parameters == null || p_Parameters.Length == 0)
                    continue;
                // Check if the type of the current parameter is had by Set(...).
                if (pi.ParameterType != p_Parameters[pi.Position].GetType())
                    return false;
            }

            return true;
        }

        /// <summary>
        /// A serializer made with extra types is kept apart from the one for the type alone.
        /// </summary>
        private static object nm_GetKeyFromTypeForSerializer(System.Type pType, System.Type[] pExtraTypes = null)
        {
            if (pExtraTypes == null || pExtraTypes.Length == 0)
                return pType.FullName;
            // Example: pType A.Shape with extras A.Circle and A.Square gives
            // "A.Shape|A.Circle|A.Square".
            return pType.FullName + "|" + string.Join("|", pExtraTypes.Select(t => t.FullName));
        }

        /// <summary>
        /// Shallow copy from object to another object of the same type.
        /// </summary>
        public static void ShallowCopyObject<T>(T from, T to) where T : class
        {
            // Copies without raising PropertyChanged.
            ShallowCopyObject(from, to, false);
        }


        /// <summary>
        /// Shallow copy from object to another object of the same type.
        /// </summary>
        public static void ShallowCopyObject<T>(T from, T to, bool invokePropertyChangedHandler) where T : class
        {
            if (from == null)
                throw new ArgumentNullException("from");
            if (to == null)
                throw new ArgumentNullException("to");
            // Copying an object onto itself would change nothing, so a reference-equal pair
            // returns at once.
            if (to == from)
                return;

            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            // Is an interface?
            var t = typeof(T);
            // When T is an interface, only the interface's properties are copied, through
            // same-named public properties of the target's run-time type.
            if (t.IsInterface)
            {
                // Both objects are locked, source first and then target, throughout the copy.
                lock (from)
                {
                    lock (to)
                    {
                        // Foreach property; copy value.
                        var t2 = to.GetType();
                        var propInfos = t.GetProperties(flags);
                        for (var p = 0; p < propInfos.Length; p++)
                        {
                            var propInfo = propInfos[p];
                            var lp_PropInfo = t2.GetProperty(propInfo.Name);
                            // Properties the target cannot write are skipped and keep their value.
                            if (!lp_PropInfo.CanWrite)
                                continue;
                            var read = propInfo.GetValue(from, null);
                            var write = propInfo.GetValue(to, null);

                            try
                            {
                                // Writes only when the values differ by object.Equals, so equal
                                // values are never set again and any setter side effects do not
                                // run for them.
                                if (!Equals(write, read))
                                    lp_PropInfo.SetValue(to, read, null);
                            }
                            catch (ArgumentException ex)
                            {
                                // The property's name is added to the message, with the original
                                // exception as the inner exception.
                                throw new ArgumentException("{0}: {1}".FormatString(propInfo.Name, ex.Message), ex);
                            }
                        }
                    }
                }
                return;
            }

            var types = new System.Collections.Generic.List<MemberInfo[]>();
            // Objects of one run-time type are copied by that type, so fields of a derived type are copied too.
            var currenttype = from.GetType() == to.GetType() ? to.GetType() : t;
            // Collects the fields of each type up to object, so private fields declared in base
            // classes are copied as well.
            do
            {
                types.Add(currenttype.GetFields(flags));
                currenttype = currenttype.BaseType;
            } while (currenttype != null);

            System.Reflection.FieldInfo eventFieldInfo = null;
            lock (from)
            {
                lock (to)
                {
                    var eventDelType = typeof(Delegate);
                    for (var e = types.GetEnumerator(); e.MoveNext(); )
                    {
                        var members = e.Current;
                        for (var m = 0; m < members.Length; m++)
                        {
                            var fieldInfo = (System.Reflection.FieldInfo)members[m];
                            // A delegate type's base is MulticastDelegate, so event backing fields
                            // and other delegate fields are skipped and the target keeps its own
                            // handlers; the one named PropertyChanged is remembered for the
                            // notification below.
                            if (eventDelType.IsAssignableFrom(fieldInfo.FieldType.BaseType))
                            {
                                if ("PropertyChanged".Equals(fieldInfo.Name, StringComparison.Ordinal))
                                    eventFieldInfo = fieldInfo;
                                continue;
                            }

                            // Reference-typed field values are copied as references, not cloned.
                            var fv = fieldInfo.GetValue(from);
                            fieldInfo.SetValue(to, fv);
                        }
                    }
                }
            }

            // When no field named PropertyChanged was found, no notification is raised.
            if (eventFieldInfo == null)
                return;
            // Notify that all the properties have changed.
            var eh = eventFieldInfo.GetValue(to) as PropertyChangedEventHandler;
            // A target with no PropertyChanged subscribers gets no notification.
            if (eh == null)
                return;

            // Runs after the locks are released and, when the flag is set, raises one event with a
            // null sender for each property of T, public or not.
            var props = t.GetProperties(flags);
            for (var i = 0; i < props.Length; i++)
            {
                var propInfo = props[i];
                if (invokePropertyChangedHandler)
                    eh(null, new PropertyChangedEventArgs(propInfo.Name));
            }
        }
    }
}
