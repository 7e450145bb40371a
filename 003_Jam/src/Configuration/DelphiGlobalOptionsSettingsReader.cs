using System;
using System.Globalization;
using System.Reflection;
using System.Xml;
using Jam.ExtensionMethods;

namespace Jam.Configuration
{
   /// <summary>
   /// This class provides an interface to load settings
   /// from an XML file
   /// </summary>
   public static class DelphiGlobalOptionsSettingsReader
   {
      private const string GLOBAL_OPTIONS = "GlobalOptions";

      private const string WRONG_TYPE_MESSAGE = "The value for property '{0}' has a wrong type: {1}";

      /// <summary>
      /// tries to load the settings from the given file, creates a new instance if the
      /// file does not exist
      /// </summary>
      /// <typeparam name="T">the type of the settings to read</typeparam>
      /// <param name="pConfigFilePath">the file path to the settings file to load</param>
      public static T ReadGlobalOptions<T>(string pConfigFilePath) where T : class, new()
      {
         // define a settings value for the function
         T settings = new T();

         // create document
         var document = new XmlDocument();

         // if the settings file exists: load it
         if (System.IO.File.Exists(pConfigFilePath))
         {
            // load
            document.Load(pConfigFilePath);

            // init properties
            InitProperties(settings, document);
         }

         // return
         return settings;
      }

      /// <summary>
      /// Walks the public instance properties of T, resolves each by name on the runtime type, and
      /// skips read-only ones.
      /// </summary>
      private static void InitProperties<T>(T pSettings, XmlDocument pDocument) where T : class, new()
      {
         Type settingsTypde = typeof(T);
         Type settingsObjectType = pSettings.GetType();

         PropertyInfo[] properties = settingsTypde.GetProperties(BindingFlags.Public | BindingFlags.Instance);

         for (int i = 0; i < properties.Length; i++)
         {
            PropertyInfo prop = properties[i];
            PropertyInfo propertyInfo = settingsObjectType.GetProperty(prop.Name);

            bool readOnly = !propertyInfo.CanWrite;

            if (!readOnly)
            {
               object value = ReadValue(pDocument, propertyInfo);

               try
               {
                  propertyInfo.SetValue(pSettings, value, null);
               }
               catch (ArgumentException argumentException)
               {
                  // Adds the property name to the conversion error and keeps the original as the
                  // inner exception.
                  throw new ArgumentException(WRONG_TYPE_MESSAGE.FormatString(prop.Name, argumentException.Message),
                                              argumentException);
               }
            }
         }
      }

      private static object ReadValue(XmlDocument pDocument, PropertyInfo pPropertyInfo)
      {
         // define the value
         // lets try to read the value beginning with an empty value but:
         // using the right typed value  
         XmlNode node = pDocument.SelectSingleNode("//" + GLOBAL_OPTIONS + "//" + pPropertyInfo.Name);

         // The XPath takes the first element with the property's name anywhere below any
         // GlobalOptions element.
         if (node == null)
         {
            // node not available, so write the default here
            try
            {
               // Gives null for reference types; value types throw here and get their default
               // instance below.
               return Convert.ChangeType(null, pPropertyInfo.PropertyType, CultureInfo.CurrentCulture);
            }
            catch (Exception exce)
            {
               // Only conversion failures fall back to a default; other exceptions propagate.
               if (!(exce is InvalidCastException) &&
                   !(exce is FormatException) &&
                   !(exce is ArgumentNullException))
               {
                  throw;
               }

               return Activator.CreateInstance(pPropertyInfo.PropertyType);
            }
         }

         // read the value according to the types
         try
         {
            // Parses with the invariant culture, so number and date text does not depend on the
            // machine's settings; enums are parsed by name or number.
            if (pPropertyInfo.PropertyType.IsEnum)
            {
               return Enum.Parse(pPropertyInfo.PropertyType, node.InnerText);
            }
            return Convert.ChangeType(node.InnerText, pPropertyInfo.PropertyType, CultureInfo.InvariantCulture);
         }
         catch (Exception exce)
         {
            if (!(exce is InvalidCastException) &&
                !(exce is FormatException) &&
                !(exce is ArgumentException))
            {
               throw;
            }
         }

         // Text that cannot be converted gives the type's default instance, not an error.
         return Activator.CreateInstance(pPropertyInfo.PropertyType);
      }
   }
}
