using Jam.Reflection;

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

using Jam.ExtensionMethods;

namespace Jam.TemplateEngine
{
    /// <summary>
    /// The template engine processor.
    /// </summary>
    [DesignTimeVisible(false)]
    public class TemplateEngineProcessor : ITypeDescriptorContext, IServiceProvider, IDisposable
    {
        #region Member

        private const string VariableMarkerBeginStandard = "[$";
        private const string VariableMarkerEndStandard = "$]";
        private const string REGEX_WithTags = "({0}[^\\r\\n]+?{1})";

        /// <summary>
        /// Built with time templates; shared by all callers, so markers or types changed on it
        /// affect every user.
        /// </summary>
        private static readonly TemplateEngineProcessor _default = new TemplateEngineProcessor();

        private IContainer _container;
        private readonly Dictionary<Type, List<PropertyInfo>> _typePropertyInfoList = new Dictionary<Type, List<PropertyInfo>>();

        private string _varMarkBegin = VariableMarkerBeginStandard;
        private string _varMarkEnd = VariableMarkerEndStandard;

        #endregion Member

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="pAddTimeTemplates">True == add time templates. False == Don't</param>
        public TemplateEngineProcessor(bool pAddTimeTemplates)
        {
            //Nur bei der Default Instanz hinzufügen
            if (pAddTimeTemplates)
                //Allgemein Zeit
                AddType(typeof(TimeTemplateObject), TemplateEnumerationOptions.TemplateEngineSourceAttribute | TemplateEnumerationOptions.PublicProperties);
        }

        /// <summary>
        /// Creates a new <see cref="TemplateEngineProcessor"/> instance with the time templates added.
        /// </summary>
        public TemplateEngineProcessor() : this(true)
        {

        }

        /// <summary>
        ///  Initializes a new instance of the <see cref="TemplateEngineProcessor"/> class.
        /// </summary>
        /// <param name="pType">
        /// The type to use as a template source.
        /// </param>
        public TemplateEngineProcessor(Type pType) : this()
        {
            AddType(pType);
        }

        /// <summary>
        /// Creates a new <see cref="TemplateEngineProcessor"/> instance.
        /// </summary>
        /// <param name="pType">
        /// The type to use as a template source.
        /// </param>
        /// <param name="pOptions">
        /// The <see cref="TemplateEnumerationOptions"/> to use.
        /// </param>
        public TemplateEngineProcessor(Type pType, TemplateEnumerationOptions pOptions)
            : this()
        {
            AddType(pType, pOptions);
        }

        #region Event's

        /// <summary>
        /// Represents the callback for the GetValueForUnkownTemplate method.
        /// </summary>
        /// <param name="pTemplate">
        /// The template name to query the user for a value.
        /// </param>
        /// <returns>
        /// The result value fot this template.
        /// </returns>
        public delegate string GetValueForTemplate(string pTemplate);

        /// <summary>
        /// Wird aufgerufen, wenn für ein Template kein Wert ermittelt werden konnte.
        /// Ist der zurückgegebene Wert nicht null, wird er eingesetzt.
        /// </summary>
        public event GetValueForTemplate GetValueForUnkownTemplate;

        /// <summary>
        /// The delegate for the DoValidateValue event.
        /// </summary>
        /// <param name="pTemplate">
        /// The ValueName of the value to validate.
        /// </param>
        /// <param name="pValue">
        /// The value to validate. The value may be replaced.
        /// </param>
        /// <returns>
        /// True == Replace the variable with the value
        /// False == Leave the variable unchanged
        /// </returns>
        public delegate bool DoValidateValue(string pTemplate, ref string pValue);
        /// <summary>
        /// This event is raised for every variable found in the text.
        /// It can be used to validate or change the value. The result
        /// decides whether the variable is replaced.
        /// </summary>
        public event DoValidateValue ValidateValue;

        #endregion Event's

        #region Public methods

        /// <summary>
        /// Adds the public properties of the passed type and (the properties
        /// have a TemplateEngineSourceAttribute) to a list or updates the 
        /// current attribute value.
        /// </summary>
        /// <param name="pTypes">The types to add.</param>
        public void AddToTemplate(params Type[] pTypes)
        {
            for (int i = 0; i < pTypes.Length; i++)
            {
                Type t = pTypes[i];
                AddType(t);
            }
        }

        /// <summary>
        /// Adds the public properties of the passed type and (the properties
        /// have a TemplateEngineSourceAttribute) to a list or updates the 
        /// current attribute value.
        /// </summary>
        /// <param name="pType">The type to add.</param>
        public void AddType(Type pType)
        {
            TypeVisitor types = new TypeVisitor(pType);
            AddType(types);
        }

        /// <summary>
        /// Adds the public properties of the passed type to a list
        /// or updates the current attribute value.
        /// </summary>
        /// <param name="pType">The type to add.</param>
        /// <param name="pOptions">The options to use</param>
        public void AddType(Type pType, TemplateEnumerationOptions pOptions)
        {
            TypeVisitor types = new TypeVisitor(pType, pOptions);
            AddType(types);
        }

        /// <summary>
        /// Adds the public properties of the passed types to a list
        /// or updates the current attribute value.
        /// </summary>
        /// <param name="pTypeVisitor">The types to add.</param>
        public void AddType(TypeVisitor pTypeVisitor)
        {
            // The exception type differs from the usual ArgumentNullException; callers catching
            // that one will miss it.
            if (pTypeVisitor == null)
                throw new NullReferenceException("The pType argument must not be null");

            // The dictionary lock is held while enumerating the visitor, and each list also gets
            // its own lock because GetEnumerator copies lists under that lock alone.
            lock (_typePropertyInfoList)
            {
                List<PropertyInfo> tempList = null;

                //Alle ermittelten Typen onfigen.
                foreach (var info in pTypeVisitor)
                {
                    // Properties are keyed by ReflectedType, the type they were obtained from,
                    // which is what lookup by pObject.GetType() later matches; a derived type's
                    // instance only finds properties registered for that exact type.
                    var type = info.ReflectedType;
                    if (_typePropertyInfoList.ContainsKey(type))
                    {
                        tempList = _typePropertyInfoList[type];
                    }
                    else
                    {
                        tempList = new List<PropertyInfo>();
                        _typePropertyInfoList.Add(type, tempList);
                    }

                    List<PropertyInfo> list = tempList;
                    lock (list)
                    {
                        //Es werden nur unique values gespeichert. Daher die Abfrage
                        //ob die Property noch nicht in der Liste vorhanden ist.
                        if (!tempList.Contains(info))
                            tempList.Add(info);
                    }
                }
            }
        }

        public string Apply(string pText, params object[] pObjects)
        {
            return Apply(pText, false, pObjects);
        }

        public string Apply(string pText, bool pUsePlainValues, params object[] pObjects)
        {
            List<object> objects = pObjects == null ? new List<object>() : new List<object>(pObjects);

            return Apply(pText, objects, pUsePlainValues);
        }

        /// <summary>
        /// Applys the template engine.
        /// </summary>
        /// <param name="pText">
        /// The text to replace the variables in.
        /// </param>
        /// <param name="pContextObjs">The context objects. Instances of all template object types are added to a copy of this list.</param>
        /// <param name="pUsePlainValues">if set to <c>true</c> [p use plain values]. This option uses the unformatted 
        /// values (as of a property). Type converters are not applied.</param>
        /// <returns>
        /// The text with replaced variables.
        /// </returns>
        public string Apply(string pText, List<object> pContextObjs, bool pUsePlainValues = false)
        {
            Type[] types = null;

            if (string.IsNullOrEmpty(pText))
                return pText;

            string result = pText;
            {
                //Alle nicht abstrakten Template Typen ermitteln und davon Instanzen
                //als Kontext Objekte hinzufügen
                {
                    // Instances of every non-abstract CommonTemplateObject type in this assembly
                    // are appended to a copy, so the caller's list stays as it was.
                    types = ReflectionUtils.GetNonAbstractTypes(typeof(CommonTemplateObject), Assembly.GetExecutingAssembly());
                    // Requires pContextObjs to be non-null; the array overloads guarantee this by
                    // creating an empty list.
                    pContextObjs = new List<object>(pContextObjs);
                    pContextObjs.AddRange(types.Select(ReflectionUtils.CreateInstanceOfType));
                }

                //Abarbeiten aller Instanzen (egal ob übergeben oder hinzugefügt)
                {
                    // Objects are processed in list order, so caller-supplied objects win over the
                    // built-in template objects added above.
                    result = ApplyInternal(result, pUsePlainValues, pContextObjs.ToArray());
                }
            }

            return result;
        }

        #region Clone

        public TemplateEngineProcessor Clone()
        {
            // Built without time templates because their properties arrive with the copied
            // dictionary.
            TemplateEngineProcessor te = new TemplateEngineProcessor(false);
            te.VariableMarkerBegin = VariableMarkerBegin;
            te.VariableMarkerEnd = VariableMarkerEnd;

            foreach (var typeProperty in _typePropertyInfoList)
            {
                // The property lists are shared with the source, so AddType on the clone also adds
                // to lists of types the source already knows; new types stay separate.
                te._typePropertyInfoList.Add(typeProperty.Key, typeProperty.Value);
            }

            return te;
        }

        public TemplateEngineProcessor Clone(Type pType)
        {
            TemplateEngineProcessor te = Clone();
            te.AddType(pType);

            return te;
        }

        #endregion Clone

        #region IDisposable (Implementation)

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable (Implementation)

        #region Enumeration

        public IEnumerator<PropertyInfo> GetEnumerator()
        {
            Dictionary<Type, List<PropertyInfo>> typeInfos;
            lock (_typePropertyInfoList)
            {
                // Snapshot under lock so callers can iterate while types are added; property lists
                // are copied individually below.
                typeInfos = new Dictionary<Type, List<PropertyInfo>>(_typePropertyInfoList);
            }

            foreach (var typeInfo in typeInfos)
            {
                List<PropertyInfo> propInfos;
                lock (typeInfo.Value)
                {
                    propInfos = new List<PropertyInfo>(typeInfo.Value);
                }

                foreach (var propInfo in propInfos)
                {
                    yield return propInfo;
                }
            }
        }

        #endregion Enumeration

        #region IServiceProvider (Implementation)

        public object GetService(Type serviceType) { return null; }

        #endregion IServiceProvider (Implementation)

        /// <summary>
        /// Gets the variable for property.
        /// </summary>
        /// <param name="pPropInfo">The property info.</param>
        /// <param name="pVariableText">The variable text. Each variable found in this text
        /// is compared (without the variable markers) against the variable name and the
        /// display name of the passed property. For the first match the matched name
        /// enclosed by the variable markers is returned.
        /// </param>
        /// <returns>Null if no matching value was found. Otherwise the variable name or
        /// displayname of passed ICustomAttributeProvider is returned.</returns>
        public string GetVariableForProperty(ICustomAttributeProvider pPropInfo, string pVariableText)
        {
            //Get the source attribute (if there is one..)
            TemplateEngineSourceAttribute tesAttr =
                TemplateEngineSourceAttribute.FindTemplateEngineSourceAttribute(pPropInfo);

            // Properties without the source attribute never match here, unlike in GetValue, where
            // they match by "Type.Property".
            if (tesAttr != null)
            {
                //Jetzt gucken ob irgendeiner der templates dem attribute gleicht.
                foreach (string tmp in GetVariables(pVariableText))
                {
                    string variable = tmp;

                    //Begin und End entfernen.
                    variable = variable.Replace(VariableMarkerBegin, string.Empty);
                    variable = variable.Replace(VariableMarkerEnd, string.Empty);

                    // The variable name is compared before the display name, and both match
                    // case-sensitively.
                    if (tesAttr.VariableName.Equals(variable, StringComparison.Ordinal))
                    {
                        //Erzeuge den variablen String: Begin + VariableName + End
                        return VariableMarkerBegin + tesAttr.VariableName + VariableMarkerEnd;
                    }
                    else if (tesAttr.DisplayName.Equals(variable, StringComparison.Ordinal))
                    {
                        //Gleiches gilt für den DisplayName. Wird dieser verwendet
                        //erzeugen wir den String anhand des DisplayName
                        return VariableMarkerBegin + tesAttr.DisplayName + VariableMarkerEnd;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Clears the lists used to store the TypeInfo values.
        /// </summary>
        public void ResetTypeCaches()
        {
            lock (_typePropertyInfoList)
            {
                _typePropertyInfoList.Clear();
            }
        }

        #region ITypeDescriptorContext (Implementation)

        /// <summary>
        /// Created lazily on first access; Dispose releases it and a later access creates a new
        /// one.
        /// </summary>
        public IContainer Container { get { return _container ?? (_container = new Container()); } }

        public void OnComponentChanged() { }

        public bool OnComponentChanging() { return true; }

        public object Instance { get { return this; } }

        public PropertyDescriptor PropertyDescriptor { get; private set; }

        #endregion ITypeDescriptorContext (Implementation)

        #endregion Public methods

        #region Public properties

        /// <summary>
        /// Returns the default <see cref="TemplateEngineProcessor"/> instance.
        /// </summary>
        public static TemplateEngineProcessor Default { get { return _default; }}

        /// <summary>
        /// Gets a list of types known by this instance.
        /// </summary>
        /// <value>The enumerator of known types.</value>
        public IEnumerable<Type> EnumeratorOfKnownTypes
        {
            // Returns the live key collection without locking; adding types while enumerating it
            // throws.
            get { return _typePropertyInfoList.Keys; }
        }

        /// <summary>
        /// Gets or sets the string that is used to begin a variable. (Default = '[$').
        /// </summary>
        /// <remarks>
        /// 
        /// Example:
        /// 
        /// -LastOption' with the default values yields to '[$LastOption$]'
        /// -LastOption' with [% and %] as the variable markers results in '[%LastOption%]'
        /// 
        /// </remarks>
        /// <value>The string that is used to begin a variable. (Default = '[$').</value>
        [System.ComponentModel.DefaultValue(VariableMarkerBeginStandard)]
        public string VariableMarkerBegin { get { return _varMarkBegin; } set { _varMarkBegin = value; } }

        /// <summary>
        /// Gets or sets the string that is used to end a variable (Default = '$]')
        /// </summary>
        /// <remarks>
        /// Example:
        /// 
        /// -LastOption' with the default values yields to '[$LastOption$]'
        /// -LastOption' with [% and %] as the variable markers results in '[%LastOption%]'
        /// </remarks>
        /// <value>The string that is used to end a variable (Default = '$]')</value>
        [System.ComponentModel.DefaultValue(VariableMarkerEndStandard)]
        public string VariableMarkerEnd { get { return _varMarkEnd; } set { _varMarkEnd = value; } }

        #endregion Public properties
        
        #region Protected methods

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">
        /// true to release both managed and unmanaged resources; 
        /// false to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the lazily created container is owned; nothing else is released.
            if (disposing && _container != null)
            {
                _container.Dispose();
                _container = null;
            }
        }

        #endregion Protected methods

        #region Private methods

        /// <summary>
        /// The apply internal method which actually performs the replacement ($variable$).
        /// </summary>
        /// <param name="pText">
        /// The pTemplate.
        /// </param>
        /// <param name="pUsePlainValues">
        /// The p use plain values.
        /// </param>
        /// <param name="pContextObject">
        /// The context object.
        /// </param>
        /// <param name="pAskUnknownHandler">
        /// True for the last context object: only then is GetValueForUnkownTemplate asked.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private string ApplyInternal(string pText, bool pUsePlainValues, object pContextObject, bool pAskUnknownHandler)
        {
            string result = pText;

            // Up to three passes, so a value that itself contains variables gets resolved; a
            // fourth level of nesting is left as text. A value that reproduces its own variable
            // ends after three passes.
            for (int i = 0; i < 3; i++)
            {
                // The list is rebuilt from the current result each pass, so variables produced by
                // the previous pass are picked up.
                List<string> templates = GetVariables(result);

                if (templates.Count == 0)
                    break;

                foreach (string variable in templates)
                {
                    // The template passed on still carries the markers; GetValue strips them
                    // itself, and the replacement below uses the marked form.
                    bool found = GetValue(pContextObject, variable, out string value, pUsePlainValues);

                    //Check if the value is set. If not call the unkown template event.
                    if (string.IsNullOrEmpty(value))
                    {
                        // Consulted only when no value was found or the value is empty, so an
                        // empty property value also reaches the handler. It is asked on the last
                        // context object only; before that the variable is left for later objects.
                        if (GetValueForUnkownTemplate != null && !pAskUnknownHandler)
                            found = false;
                        else if (GetValueForUnkownTemplate != null)
                        {
                            value = GetValueForUnkownTemplate(variable);
                            //Solange value != null einsetzen.
                            if (value != null)
                                found = true;
                        }
                    }

                    //Check if the value's format is ok or should be recreated
                    if (ValidateValue != null)
                    {
                        // The handler's result overrides "found" entirely: it can suppress a known
                        // value or force insertion of an empty or unresolved one.
                        found = ValidateValue(variable, ref value);
                    }

                    //Jetzt Text ersetzen
                    if (found)
                        result = result.Replace(variable, value);
                }
            }

            return result;
        }

        /// <summary>
        /// Liest alle Variablen im Templatetext ein und erstellt eine Liste. 
        /// </summary>
        /// <param name="pText">
        /// The input Template.
        /// </param>
        /// <returns>
        /// The list with the variables found.
        /// </returns>
        private List<string> GetVariables(string pText)
        {
            return GetVariables(pText, VariableMarkerBegin, VariableMarkerEnd);
        }

        /// <summary>
        /// Liest alle Variablen im Templatetext ein und erstellt eine Liste. 
        /// </summary>
        /// <param name="pText">
        /// The input Template.
        /// </param>
        /// <returns>
        /// The list with the variables found.
        /// </returns>
        private static List<string> GetVariables(string pText, string pBegin, string pEnd)
        {
            List<string> tempList = new List<string>();
            // Only the begin marker is tested; without it the regex cannot match and construction
            // is skipped.
            if (!pText.Contains(pBegin))
                return tempList; // early exit

            // Non-greedy and single-line: "[$a$] x [$b$]" yields "[$a$]" and "[$b$]", and a
            // variable cannot span a line break. Markers are escaped so characters like $ and [
            // match literally.
            Regex regEx = new Regex(REGEX_WithTags.FormatStringInv(
                Regex.Escape(pBegin), 
                Regex.Escape(pEnd)));

            foreach (Match match in regEx.Matches(pText))
            {
                if (match.Groups.Count > 0)
                {
                    // Group 1 is the whole match including markers; duplicates are kept, and the
                    // second replace of the same variable finds nothing left.
                    tempList.Add(match.Groups[1].Value);
                }
            }
                
            return tempList;
        }

        /// <summary>
        /// Abarbeiten der Variablenliste und ersetzen der Variablen durch den korrekten wert.
        /// </summary>
        /// <param name="pText">
        /// The text to replace the variables in.
        /// </param>
        /// <param name="pUsePlainValues">
        /// The p use plain values.
        /// </param>
        /// <param name="pObjects">
        /// The objects.
        /// </param>
        /// <returns>
        /// The text with the replaced variables.
        /// </returns>
        private string ApplyInternal(string pText, bool pUsePlainValues, IEnumerable pObjects)
        {
            //Für jedes Object die Objektliste prüfen
            string result = pText;

            List<object> objects = pObjects.Cast<object>().Where(pObj => pObj != null).ToList();
            for (int i = 0; i < objects.Count; i++)
            {
                // Each object runs its own up-to-three passes; a variable left by one object can
                // still be resolved by a later one. The unknown-template handler comes last.
                result = ApplyInternal(result, pUsePlainValues, objects[i], i == objects.Count - 1);
            }

            return result;
        }

        /// <summary>
        /// Erhält den aktuellen Template-Wert abhängig vom aktuellen Scope.
        /// </summary>
        /// <param name="pObject">
        /// The object.
        /// </param>
        /// <param name="pTemplate">
        /// The template.
        /// </param>
        /// <param name="pValue">
        /// The value.
        /// </param>
        /// <param name="pUsePlainValues">
        /// The p use plain values.
        /// </param>
        /// <returns>
        /// True if the template was found.
        /// </returns>
        private bool GetValue(object pObject, string pTemplate, out string pValue, bool pUsePlainValues)
        {
            pValue = string.Empty;

            //Begin und End entfernen.
            pTemplate = pTemplate.Replace(VariableMarkerBegin, string.Empty);
            pTemplate = pTemplate.Replace(VariableMarkerEnd, string.Empty);

            ///============================
            /// 1. PUD UserTextTemplate
            ///============================
            foreach (UserTextTemplate utm in UserTextTemplateList.Instance)
            {
                if (pTemplate.Equals(utm.VariableName, StringComparison.Ordinal))
                {
                    pValue = utm.Content;
                    return true;
                }
            }

            ///============================
            /// 2. Properties
            ///============================
            Type type = pObject.GetType();
            List<PropertyInfo> propInfoList;
            Dictionary<Type, List<PropertyInfo>> typePropertyInfoList = _typePropertyInfoList;
            
            lock (typePropertyInfoList)
            {
                if (_typePropertyInfoList.ContainsKey(type))
                    // ReSharper disable once PossibleNullReferenceException
                    propInfoList = _typePropertyInfoList[type];
                else
                    return false;
            }

            // ReSharper disable once PossibleNullReferenceException
            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            if (propInfoList == null)
                return false;

            //Haben wir für den Typen eine Property mit dem Namen des
            //pTemplate erzeugt? Dann zurück geben
            foreach (PropertyInfo propInfo in propInfoList)
            {
                //Mit dem TemplateEngineSourceAttribute vergleichen ob der 
                //template name dem Propertynamen oder dem VariableName gleicht
                TemplateEngineSourceAttribute templateEngineSourceAttr =
                    TemplateEngineSourceAttribute.FindTemplateEngineSourceAttribute(propInfo);

                if (templateEngineSourceAttr != null)
                {
                    //VariableName ?
                    if (GetValue(
                            pObject,
                            pTemplate,
                            propInfo,
                            templateEngineSourceAttr.VariableName,
                            ref pValue,
                            pUsePlainValues))
                    {
                        //VariableName ok
                        return true;
                    }
                    continue;
                }

                //Es wurde gar kein Attr gefunden.
                if (GetValue(
                        pObject,
                        pTemplate,
                        propInfo,
                        string.Empty,
                        ref pValue,
                        pUsePlainValues))
                {
                    return true;
                }
            }

            return false;
        }

        private bool GetValue(
            object pObject,
            string pTemplate,
            PropertyInfo pPropInfo,
            string pVarName,
            ref string pResultVal,
            bool pUsePlainValues)
        {
            // Without a variable name the template must be "TypeName.PropertyName", using the
            // reflected type's short name; the comparison ignores case, unlike the ordinal match
            // on user text templates.
            if ((string.IsNullOrEmpty(pVarName) ? pPropInfo.ReflectedType.Name + "." + pPropInfo.Name : pVarName)
                .Equals(pTemplate, StringComparison.OrdinalIgnoreCase))
            {
                // A matching property is read even when a converter then replaces its value;
                // getter exceptions propagate to the caller.
                object pResult = pPropInfo.GetValue(pObject, null);

                //Gibt es einen TypeConverter für die Property, wird dieser für die Ausgabe verwendet.
                TypeConverterAttribute converterAttr = ReflectionUtils.GetAttribute<TypeConverterAttribute>(pPropInfo);

                if (!pUsePlainValues && converterAttr != null)
                {
                    // The converter is created anew for each variable. Type.GetType returns null
                    // for a name it cannot resolve, and Activator.CreateInstance then throws.
                    TypeConverter converter = Activator.CreateInstance(Type.GetType(converterAttr.ConverterTypeName)) as TypeConverter;

                    if (converter != null && converter.CanConvertTo(typeof(string)))
                    {
                        try
                        {
                            // PropertyDescriptor is exposed through ITypeDescriptorContext, so the
                            // converter sees this instance as its context; the descriptor is the
                            // object's first property, not necessarily the one being converted.
                            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(pObject, new Attribute[] { new TypeConverterAttribute() });
                            if (properties != null && properties.Count > 0)
                                PropertyDescriptor = properties[0];

                            // A NullReferenceException here, such as a null conversion result at
                            // the next line, falls through to plain ToString output.
                            object converted = converter.ConvertTo(this, CultureInfo.CurrentCulture, pResult, typeof(string));
                            pResultVal = converted.ToString();
                            return true;
                        }
                        catch (NullReferenceException)
                        {
                        }
                    }
                }

                if (pResult != null)
                    pResultVal = pResult.ToString();

                // A matched property with a null value still counts as found; the text is replaced
                // with the empty string unless an unknown-template handler supplies a value.
                return true;
            }

            return false;
        }

        #endregion Private methods
    }
}
