namespace Jam.ExtensionMethods
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using Utils;
    using Diagnostics;
    using Reflection;

    public static class ObjectExtensions
    {
        /// <summary>
        /// Returns null instead of throwing when pValue is not a T.
        /// </summary>
        public static T As<T>(this object pValue) where T : class
        {
            return pValue as T;
        }

        /// <summary>
        /// This method does not perform a cast as the name suggest, but uses the Convert class instead to change the type.
        /// This allows to 'cast' a string to long which is normally not possible. Also, it uses the CurrentCulture which could have unwanted behavior when 'casting' double to string.
        /// Use the As&lt;T&gt; or Cast&lt;T&gt; methods instead or if you need an extensionthat uses ChangeType, create a better named extension with a configurable culture (overload).
        /// </summary>
        /// <param name="pValue"></param>
        /// <param name="pDestinationType"></param>
        /// <returns></returns>
        [Obsolete("This method does not perform a cast as the name suggest, but uses the Convert class instead to change the type. This allows to 'cast' a string to long which is normally not possible. Also, it uses the CurrentCulture which could have unwanted behavior when 'casting' double to string. Use the As<T> or Cast<T> methods instead or if you need an extensionthat uses ChangeType, create a better named extension with a configurable culture (overload). (15.06.2018)", false)]
        public static object CastTo(this object pValue, Type pDestinationType)
        {
            if (pDestinationType == null)
                throw new ArgumentNullException(Constants.ArgumentNull_Type);

            if (pDestinationType.IsGenericType
                && pDestinationType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                if (pValue == null)
                    return null;

                var nullableConverter = new NullableConverter(pDestinationType);
                pDestinationType = nullableConverter.UnderlyingType;
            }

            return Convert.ChangeType(pValue, pDestinationType, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// This is a real cast, so unboxing needs the exact type. A boxed int cast to long throws
        /// InvalidCastException.
        /// </summary>
        public static T CastTo<T>(this object pValue)
        {
            return (T) pValue;
        }

        public static T Clone<T>(this T pObjectToClone)
        {
            return ReflectionUtils.Clone<T>(pObjectToClone);
        }

        /// <summary>
        /// Returns the current stack trace.
        /// </summary>
        /// <param name="pObject"></param>
        /// <returns></returns>
        public static string CurrentStack(this object pObject)
        {
            var currentStack = new StringCollectionEx();
            var frames = new StackTrace().GetFrames();

            for (int i = 1; i < frames.Length; i++)
            {
                var method = frames[i].GetMethod();

                currentStack.Add(method.DeclaringType.FullName + "." + method);
            }

            return currentStack.ToString();
        }

        /// <summary>
        /// Return a string that represents the contents of the object instance.
        /// Works like an enhanced version of the ToString() method.
        /// </summary>
        /// <param name="pObjectToDump">Object to dump to a string, not a problem if null.</param>
        /// <param name="pMaxDepth"></param>
        /// <returns>Going deep dive is recursive, so you probably don't want to call this method too often.</returns>
        public static string Dump(this object pObjectToDump, int pMaxDepth = 3)
        {
            using (var writer = new StringWriter(CultureInfo.CurrentCulture))
            {
                ObjectDumper.Write(pObjectToDump, pMaxDepth, writer);

                return writer.ToString();
            }
        }

        /// <summary>
        /// Gets the size in bytes of the object when serialized as xml. Does not work with circular references!
        /// </summary>
        /// <param name="pObject">Object which size is needed to calculate.</param>
        /// <returns>Returns negative number if was not successful.</returns>
        public static long GetSizeXML(this object pObject)
        {
            try
            {
                XmlSerializer xmlSerializer = pObject.GetType().GetXmlSerializer();
                using (var ms = new MemoryStream())
                {
                    xmlSerializer.Serialize(ms, pObject);
                    return ms.Length;
                }
            }
            catch (SerializationException)
            {
                return -1;
            }
            catch (InvalidOperationException)
            {
                return -1;
            }
        }

        /// <summary>
        /// Null is never an instance of T, so a null pObject gives true.
        /// </summary>
        public static bool IsNotInstanceOf<T>(this object pObject)
        {
            return !(pObject is T);
        }

        /// <summary>
        /// Determines whether an instance of a specified type can be assigned to a variable of the current type.
        /// </summary>
        /// <param name="pObject"></param>
        /// <param name="pType"></param>
        /// <returns></returns>
        public static bool IsNotInstanceOf(this object pObject, Type pType)
        {
            return !pType.IsInstanceOfType(pObject);
        }

        public static bool IsNotNull(this object pObject)
        {
            return pObject != null;
        }

        public static bool IsNull(this object pObject)
        {
            return pObject == null;
        }

        /// <summary>
        /// Equals is called on pSource, so a null pSource throws NullReferenceException.
        /// </summary>
        public static bool NotEquals(this object pSource, object pValue)
        {
            return !pSource.Equals(pValue);
        }
    }
}
