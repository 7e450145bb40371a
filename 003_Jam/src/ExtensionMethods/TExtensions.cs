/*
 * Saves an object to an XML file or fills an existing object from one, both through
 * ReflectionUtils with optional extra types. Also reads the PropertyInfo or the name picked by a
 * property-selector expression.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Jam;
using Jam.ExtensionMethods;
using Jam.Reflection;
using Jam.Utils;
using Newtonsoft.Json;

namespace Jam.ExtensionMethods {
    public static class TExtensions {
        #region Public Methods and Operators

        /// <summary>
        /// Passes null for the extra types, which reaches ReflectionUtils as a null list.
        /// </summary>
        public static void DeserializeFromXML<T>(this T pObject, string pFilePath) where T : class {
            DeserializeFromXML(pObject, pFilePath, null);
        }

        /// <summary>
        ///     https://stackoverflow.com/questions/6115721/how-to-save-restore-serializable-object-to-from-file
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pObject"></param>
        /// <param name="pFilePath"></param>
        public static void DeserializeFromXML<T>(this T pObject, string pFilePath, params Type[] pTypes) where T : class {
            if (pObject == null) throw new ArgumentNullException(nameof(pObject));
            if (pFilePath == null) throw new ArgumentNullException(nameof(pFilePath));

            // The caller's reference is kept in obj, and the file is read in full and parsed into
            // a separate instance.
            T obj = pObject;
            pObject = null;

            using (var reader = new System.IO.StreamReader(pFilePath)) {
                pObject = ReflectionUtils.DeserializeFromXML<T>(reader.ReadToEnd(), pTypes?.ToList());
            }

            // The caller's instance cannot be replaced, so each instance field returned by
            // typeof(T).GetFields is copied onto it from the parsed instance. Fields declared only
            // on a subclass of T are left unchanged.
            typeof(T).GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).ForEach(e => e.SetValue(obj, e.GetValue(pObject)));
        }

        /// <summary>
        /// pClass is not used; it only lets the compiler infer T from an instance.
        /// </summary>
        public static PropertyInfo GetPropertyInfo<T, TValue>(this T pClass, Expression<Func<T, TValue>> pSelector) {
            return pSelector.GetPropertyInfo();
        }

        public static string GetPropertyName<T, TValue>(this T pClass, Expression<Func<T, TValue>> pSelector) {
            return pClass.GetPropertyInfo(pSelector).Name;
        }

        /// <summary>
        ///     https://stackoverflow.com/questions/6115721/how-to-save-restore-serializable-object-to-from-file
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pObject"></param>
        /// <param name="pFilePath"></param>
        public static void SerializeToXML<T>(this T pObject, string pFilePath) {
            SerializeToXML(pObject, pFilePath, null);
        }

        public static void SerializeToXML<T>(this T pObject, string pFilePath, params Type[] pTypes) {
            if (pObject == null) throw new ArgumentNullException(nameof(pObject));
            if (pFilePath == null) throw new ArgumentNullException(nameof(pFilePath));

            // StreamWriter creates the file at pFilePath or overwrites an existing one.
            using (var writer = new System.IO.StreamWriter(pFilePath)) {
                writer.Write(ReflectionUtils.SerializeAsXML(pObject, pTypes?.ToList()));
            }
        }

        #endregion
    }
}
