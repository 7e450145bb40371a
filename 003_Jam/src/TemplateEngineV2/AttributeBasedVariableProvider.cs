using System;
using System.Linq;
using System.Reflection;
using Jam.ExtensionMethods;

namespace Jam.TemplateEngineV2
{
    /// <summary>
    /// Provide access to TemplateVariables defined by TemplateEngineVariableAttribute on type properties
    /// </summary>
    public class AttributeBasedVariableProvider : TemplateEngineVariableProviderBase
    {
        /// <summary>
        /// Try to find property in Type with TemplateEngineVariableAttribute and convert information there
        /// to TemplateVariable or own property.
        /// </summary>
        /// <param name="pType">Type to analyse</param>
        public AttributeBasedVariableProvider(Type pType) : base(pType)
        {
            // GetProperties with no flags returns public properties only, both static and
            // instance.
            PropertyInfo[] propertyInfos = pType.GetProperties();
            System.Collections.Generic.List<PropertyInfo> propertyInfoWithAttributeList = propertyInfos.Where(pInfo => pInfo.IsAttributeDefined<TemplateEngineVariableAttribute>(true)).ToList();

            // A type with no marked property is rejected instead of producing an empty provider.
            if (propertyInfoWithAttributeList.IsEmpty())
            {
                throw new System.ArgumentException("No property was found with TemplateEngineVariableAttribute defined", "pType");
            }

            foreach (var propertyInfo in propertyInfoWithAttributeList)
            {
                // A type-converter formatter is built only when the attribute asks for one;
                // otherwise the formatter is null.
                Func<object, string> formatFunc = propertyInfo.GetCustomAttribute<TemplateEngineVariableAttribute>().UseTypeConverter ? GetTypeConverterFormatFunc(propertyInfo) : null;
                string variableName = propertyInfo.GetCustomAttribute<TemplateEngineVariableAttribute>().Variable;
                // A null Variable falls back to the property name, while an empty string is kept
                // as the name.
                if (variableName == null)
                {
                    variableName = propertyInfo.Name;
                }


                // Each foreach iteration has its own propertyInfo, so every lambda reads the
                // property it was created for.
                TemplateVariable newTemplateVariable = new TemplateVariable(variableName, (arg => propertyInfo.GetValue(arg)), formatFunc);
                Add(newTemplateVariable);
            }
        }
    }
}
