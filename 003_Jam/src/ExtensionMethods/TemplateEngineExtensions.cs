using System;
using System.Linq;
using System.Reflection;
using Jam.TemplateEngineV2;

namespace Jam.ExtensionMethods {
    public static class TemplateEngineExtensions {
        #region Public Methods and Operators

        /// <summary>
        ///     Registers an exiternal type with externally defined Variables
        /// </summary>
        /// <param name="pTemplateEngineProcessor"></param>
        /// <param name="pAssembly"></param>
        public static void Register(this TemplateEngineProcessor pTemplateEngineProcessor, Assembly pAssembly) {
            // Creates one instance per matching type through its parameterless constructor and
            // registers each. A type without such a constructor makes Activator throw, and
            // registration stops partway. A type matches when one of its base types is a closed
            // form of the generic MappingBasedVariableProvider<>.
            pAssembly
                .GetTypes()
                .Where(DerivesFromMappingProvider)
                .Select(e => (ITemplateEngineVariableProvider) Activator.CreateInstance(e))
                .ForEach(pTemplateEngineProcessor.Register);
        }

        private static bool DerivesFromMappingProvider(Type pType) {
            for (var t = pType.BaseType; t != null; t = t.BaseType) {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(MappingBasedVariableProvider<>)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        ///     Registers the object with only the internally defined Variables
        /// </summary>
        /// <param name="pTemplateEngineProcessor"></param>
        /// <param name="pType"></param>
        public static void Register(this TemplateEngineProcessor pTemplateEngineProcessor, Type pType) {
            // Builds the provider from the type's attributes only; no instance of the type is
            // created here.
            pTemplateEngineProcessor.Register(new AttributeBasedVariableProvider(pType));
        }

        /// <summary>
        ///     Registers the object with only the internally defined Variables
        /// </summary>
        /// <typeparam name="TClass"></typeparam>
        /// <param name="pTemplateEngineProcessor"></param>
        public static void Register<TClass>(this TemplateEngineProcessor pTemplateEngineProcessor) {
            pTemplateEngineProcessor.Register(new AttributeBasedVariableProvider(typeof(TClass)));
        }

        #endregion
    }
}
