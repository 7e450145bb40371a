using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using Jam.ExtensionMethods;
using Jam.Logging;
using Jam.Utils;
using jz = global::FxResources.Jam.Utils.Strings;

/// <summary>
/// Resource Provider stores and provides strings and images used by the
/// rest of the system.
/// </summary>
namespace Jam.ResourceUtils
{
  /// <summary>
  /// Every lookup returns null when no mapping is found and logs a warning, except the display-name
  /// lookups, which fall back to the enum value, the property name or the type name.
  /// </summary>
  public class ResourceProvider : IResourceProvider, IResourceProviderRegistry
  {
    /// <summary>
    /// The logger is keyed to Jam.Utils.ResourceProvider, not to this class.
    /// </summary>
    private static readonly ILog log = LogManager.GetLogger(typeof (Jam.Utils.ResourceProvider));

    /// <summary>Gets a descriptive text for a System.Enum.</summary>
    public string GetDescription(Enum pValue)
    {
      if(pValue == null)
        throw new ArgumentNullException(jz.dvr(29839));

      string result = null;

      FieldInfo fieldInfo;

      // An enum value with no named field, such as an unnamed number or a flags combination, makes
      // GetField return null, so the lookup is skipped and a warning is logged.
      if((fieldInfo = pValue.GetType().GetField(pValue.ToString())) != null)
      {
        result = this.typeMappings.GetOrDefault(pValue.GetType())?.MemberResourcesByMemberInfo.GetOrDefault(fieldInfo)?.Description;
      }

      if(result == null)
      {
        log.WarnFormat(jz.dvr(30070), pValue.GetType().Name, pValue.ToString());
      }

      return result;
    }

    /// <summary>
    /// Gets a descriptive text for a type property.
    /// </summary>
    public string GetDescription(PropertyInfo pPropertyInfo)
    {
      if(pPropertyInfo == null)
        throw new ArgumentNullException(jz.dvr(30017));

      string result;

      ITypeResourceAccessor typeResourceAccessor = this.typeMappings.GetOrDefault(pPropertyInfo.ReflectedType);

      // A lookup by PropertyInfo on the reflected type comes first, so a mapping that targets a
      // derived type wins over one on the declaring type.
      if(typeResourceAccessor == null ||
          (result = typeResourceAccessor.MemberResourcesByMemberInfo.GetOrDefault(pPropertyInfo)?.Description) == null)
      {
        // Falls back to a lookup by name on the declaring type, because a PropertyInfo taken from
        // a derived type does not equal the one the declaring type's mapping holds.
        result = this.typeMappings.GetOrDefault(pPropertyInfo.DeclaringType)?.MemberResourcesByName.GetOrDefault(pPropertyInfo.Name)?.Description;

        // Tries the type declaring the base definition last, so an override can take its text from
        // the base class mapping.
        if(result == null && pPropertyInfo.GetBaseDefinition() != null)
          result = this.typeMappings.GetOrDefault(pPropertyInfo.GetBaseDefinition()?.DeclaringType)?.MemberResourcesByName.GetOrDefault(pPropertyInfo.Name)?.Description;
      }

      if(result == null)
      {
        log.WarnFormat(jz.dvr(30007), pPropertyInfo.ReflectedType.Name, pPropertyInfo.Name);
      }

      return result;
    }

    /// <summary>
    /// Gets a descriptive text for a type.
    /// </summary>
    public string GetDescription(Type pType)
    {
      if(pType == null)
        throw new ArgumentNullException(jz.dvr(29952));

      var result = this.typeMappings.GetOrDefault(pType)?.Description;
      
      if(result == null)
      {
        log.WarnFormat(jz.dvr(29966), pType.Name);
      }

      return result;
    }

    /// <summary>
    /// Gets a displayable name for a System.Enum.
    /// </summary>
    public string GetDisplayName(Enum pValue)
    {
      if(pValue == null)
        throw new ArgumentNullException(jz.dvr(30167));

      string result = null;

      FieldInfo fieldInfo;

      if((fieldInfo = pValue.GetType().GetField(pValue.ToString())) != null)
      {
        result = this.typeMappings.GetOrDefault(pValue.GetType())?.MemberResourcesByMemberInfo.GetOrDefault(fieldInfo)?.DisplayName;
      }

      if(result == null)
      {
        log.WarnFormat(jz.dvr(30174), pValue.GetType().Name, pValue.ToString());
      }

      // The enum value's own name is used when no mapping exists, so callers always get text back.
      return result ?? pValue.ToString();
    }

    /// <summary>
    /// Gets a displayable name for a type property.
    /// </summary>
    public string GetDisplayName(PropertyInfo pPropertyInfo)
    {
      if(pPropertyInfo == null)
        throw new ArgumentNullException(jz.dvr(29302));

      string result;

      ITypeResourceAccessor typeResourceAccessor = this.typeMappings.GetOrDefault(pPropertyInfo.ReflectedType);

      if(typeResourceAccessor == null ||
          (result = typeResourceAccessor.MemberResourcesByMemberInfo.GetOrDefault(pPropertyInfo)?.DisplayName) == null)
      {
        result = this.typeMappings.GetOrDefault(pPropertyInfo.DeclaringType)?.MemberResourcesByName.GetOrDefault(pPropertyInfo.Name)?.DisplayName;

        if(result == null && pPropertyInfo.GetBaseDefinition() != null)
          result = this.typeMappings.GetOrDefault(pPropertyInfo.GetBaseDefinition()?.DeclaringType)?.MemberResourcesByName.GetOrDefault(pPropertyInfo.Name)?.DisplayName;
      }

      if(result == null)
      {
        log.WarnFormat(jz.dvr(29284), pPropertyInfo.ReflectedType.Name, pPropertyInfo.Name);
      }

      // The property name is the fallback, so the result is never null.
      return result ?? pPropertyInfo.Name;
    }

    /// <summary>
    /// Gets a displayable name for a type.
    /// </summary>
    public string GetDisplayName(Type pType)
    {
      if(pType == null)
        throw new ArgumentNullException(jz.dvr(29213));

      var result = this.typeMappings.GetOrDefault(pType)?.DisplayName;

      if(result == null)
      {
        log.WarnFormat(jz.dvr(29211), pType.Name);
      }

      return result ?? pType.Name;
    }

    /// <summary>
    /// Gets an icon for a System.Enum type value.
    /// </summary>
    public Image GetIcon(Enum pValue, IconSize pSize)
    {
      if(pValue == null)
        throw new ArgumentNullException(jz.dvr(29384));

      Image result = null;

      FieldInfo fieldInfo;

      if((fieldInfo = pValue.GetType().GetField(pValue.ToString())) != null)
      {
        result = this.typeMappings.GetOrDefault(pValue.GetType())?.MemberResourcesByMemberInfo.GetOrDefault(fieldInfo)?.Icons.GetOrDefault(pSize);
      }

      if(result == null)
      {
        log.WarnFormat(jz.dvr(29367), pValue.GetType().Name, pValue.ToString());
      }

      return result;
    }

    /// <summary>
    /// Gets an icon for a given <see cref="IconSize">icon size</see> for a type.
    /// </summary>
    public Image GetIcon(Type pType, IconSize pSize)
    {
      if(pType == null)
        throw new ArgumentNullException(jz.dvr(29338));

      var result = this.typeMappings.GetOrDefault(pType)?.Icons.GetOrDefault(pSize);

      if(result == null)
      {
        log.WarnFormat(jz.dvr(29312), pType.Name);
      }

      return result;
    }


    /// <summary>
    /// Registers a list of IResourceMappers.
    /// </summary>
    public void Register(params IResourceMapper[] pResourceMapper)
    {
      this.Register((IEnumerable<IResourceMapper>) pResourceMapper);
    }

    /// <summary>
    /// Registers a list of IResourceMappers.
    /// </summary>
    public void Register(IEnumerable<IResourceMapper> pResourceMappers)
    {
      foreach (var mapper in pResourceMappers)
      {
        // AddRange on a dictionary will throw on a type that is already registered if it behaves
        // like Add; a type can be mapped only once until Clear is called.
        this.typeMappings.AddRange(mapper.MappedTypes);
      }
    }


    /// <summary>
    /// Registers a list of ITypeResourceAccessors.
    /// </summary>
    public void Register(params ITypeResourceAccessor[] pTypeMappings)
    {
      Register((IEnumerable<ITypeResourceAccessor>) pTypeMappings);
    }

    /// <summary>
    /// Registers a list of ITypeResourceAccessors.
    /// </summary>
    public void Register(IEnumerable<ITypeResourceAccessor> pTypeMappings)
    {
      foreach(ITypeResourceAccessor typeResourceAccessor in pTypeMappings)
      {
        // A type registered twice throws ArgumentException from Dictionary.Add, and the earlier
        // mapping stays.
        this.typeMappings.Add(typeResourceAccessor.TargetType, typeResourceAccessor);
      }
    }

    /// <summary>
    /// Clears all registered type mappings.
    /// </summary>
    public void Clear()
    {
      // The dictionary is not locked, so registering, clearing and looking up must not overlap
      // across threads.
      this.typeMappings.Clear();
    }
    
    /// <summary>
    /// The default resource provider
    /// </summary>
    private static readonly Lazy<ResourceProvider> instance = new Lazy<ResourceProvider>(() => new ResourceProvider());

    /// <summary>
    /// Gets the default resource provider instance
    /// </summary>
    public static ResourceProvider DefaultInstance
    {
      // The instance is made on first access, and the Lazy default makes that thread-safe; it
      // starts with no mappings until something is registered.
      get { return instance.Value; }
    }

    /// <summary>
    /// Registered type resource accessors by type.
    /// </summary>
    private readonly IDictionary<Type, ITypeResourceAccessor> typeMappings = new Dictionary<Type, ITypeResourceAccessor>();
  }
}
