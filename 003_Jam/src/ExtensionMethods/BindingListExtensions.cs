/*
 * Converts a BindingList into a DataTable whose locale is the current culture. When T is a value
 * type or string, the table has a single "Value" column with one row per item. Otherwise each
 * public property of T becomes a column of that property's type, with Nullable types unwrapped to
 * their underlying type, and each item fills one row. The one-argument overload passes false, so
 * no values are skipped. On any exception the partly built table is disposed and the exception is
 * rethrown.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;

namespace Jam.ExtensionMethods
{
  [SuppressMessage( "Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses" )]
  public static class BindingListExtensions
  {
    public static DataTable GetDataTable<T>( this BindingList<T> pList )
    {
      return GetDataTable( pList, false );
    }

    public static DataTable GetDataTable<T>( this BindingList<T> pList, bool pIgnoreBrowsableFalseValues )
    {
      DataTable dataTable = new DataTable();

      try
      {
        CultureInfo cultureInfo = CultureInfo.CurrentCulture;
        dataTable.Locale = cultureInfo;

        // Strings are matched separately because they are not value types but have no useful
        // properties to map.
        if ( typeof( T ).IsValueType || ( typeof( T ) == typeof( string ) ) )
        {
          dataTable.Columns.Add( new DataColumn( "Value" ) );

          foreach ( T item in pList )
          {
            DataRow dataRow = dataTable.NewRow();
            dataRow[ 0 ] = item;

            dataTable.Rows.Add( dataRow );
          }

          return dataTable;
        }

        PropertyInfo[] propertyInformations = typeof( T ).GetProperties();

        for ( Int32 j = 0; j < propertyInformations.Length; j++ )
        {
          PropertyInfo propertyInformation = propertyInformations[ j ];
          Type type = propertyInformation.PropertyType;

          if ( type.IsGenericType )
          {
            // DataColumn cannot take a Nullable type. A property of type int? therefore becomes an
            // int column, and a null value is stored as DBNull.
            if ( type.GetGenericTypeDefinition() == typeof( Nullable<> ) )
            {
              var nullableConverter = new NullableConverter( type );
              type = nullableConverter.UnderlyingType;
            }
          }

          using ( DataColumn dataColumn = new DataColumn( propertyInformation.Name, type ) )
          {
            dataColumn.AllowDBNull = true;
            dataTable.Columns.Add( dataColumn );
          }
        }

        for ( Int32 i = 0; i < pList.Count; i++ )
        {
          DataRow dataRow = dataTable.NewRow();

          for ( Int32 j = 0; j < dataTable.Columns.Count; j++ )
          {
            // Column j lines up with propertyInformations[j] because the columns were added from
            // that same array in order.
            BrowsableAttribute browsableAttribute = Jam.Reflection.ReflectionUtils.GetAttributeFromProperty<BrowsableAttribute>( typeof( T ), propertyInformations[ j ].Name );

            // Skipping affects only values, never columns. A property marked [Browsable(false)]
            // keeps its column, and its cell keeps the column's default.
            if ( pIgnoreBrowsableFalseValues && ( browsableAttribute != null ) && !browsableAttribute.Browsable )
            {
              continue;
            }

            Object value = propertyInformations[ j ].GetValue( pList[ i ], null );

            // Null property values are written as DBNull.Value. This is allowed because every
            // column was created with AllowDBNull set.
            if ( value == null )
            {
              dataRow[ j ] = DBNull.Value;
            }
            else
            {
              dataRow[ j ] = value;
            }
          }

          dataTable.Rows.Add( dataRow );
        }
      }
      catch
      {
        // The table is disposed here only because it is never returned to the caller on failure.
        dataTable.Dispose();
        throw;
      }

      return dataTable;
    }
  }
}
