using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Jam.TemplateEngine
{
    /// <summary>
    /// Visitor class for type, where you can specify enumeration options
    /// </summary>
    public class TypeVisitor
    {
        /// <summary>
        /// Create visitor class with overloaded constructor with some default values
        /// </summary>
        /// <param name="pType">Type to analyse for TemplateEngineSource attribute</param>
        public TypeVisitor(Type pType) : this(pType, TemplateEnumerationOptions.TemplateEngineSourceAttribute | TemplateEnumerationOptions.PublicProperties)
        {
        }

        /// <summary>
        /// Create visitor class
        /// </summary>
        /// <param name="pType">Type to analyse for TemplateEngineSource attribute</param>
        /// <param name="pOptions">Enumerations options</param>
        public TypeVisitor(Type pType, TemplateEnumerationOptions pOptions)
        {
            m_TypeToAnalyse = pType;
            m_Options = pOptions;
        }

        /// <summary>
        /// Type to analyse for TemplateEngineSource attribute
        /// </summary>
        public Type TypeToAnalyse => m_TypeToAnalyse;

        /// <summary>
        /// Get Enumerator
        /// </summary>
        /// <returns>Enumerator</returns>
        public IEnumerator<PropertyInfo> GetEnumerator()
        {
            // Only public instance properties are examined, so static and non-public properties
            // never appear.
            BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.Instance;
            PropertyInfo[] buff = TypeToAnalyse.GetProperties(bindingFlags);

            for (int i = 0; i < buff.Length; ++i)
            {
                PropertyInfo propertyInfo = buff[i];

                // Write-only properties are skipped because a template variable needs a value to
                // read.
                if (!propertyInfo.CanRead)
                    continue;

                // With the attribute option, only properties marked with
                // TemplateEngineSourceAttribute are yielded.
                if ((m_Options & TemplateEnumerationOptions.TemplateEngineSourceAttribute) == TemplateEnumerationOptions.TemplateEngineSourceAttribute &&
                    TemplateEngineSourceAttribute.FindTemplateEngineSourceAttribute(propertyInfo) != null)
                {
                    yield return propertyInfo;
                    continue;
                }

                // With the PublicProperties option, every readable public property is yielded
                // whether or not it has the attribute.
                if ((m_Options & TemplateEnumerationOptions.PublicProperties) == TemplateEnumerationOptions.PublicProperties)
                {
                    yield return propertyInfo;
                }
            }
        }

        #region Private implementation

        private readonly TemplateEnumerationOptions m_Options;
        private readonly Type m_TypeToAnalyse;

        #endregion
    }
}
