namespace Jam.Diagnostics.Logging.WindowsEventLog
{
  using System;
  using System.Diagnostics.Eventing.Reader;
  using System.Xml.Serialization;

  /// <summary>
  /// Base class for details of an event log entry
  /// </summary>
  /// <typeparam name="T">The expected Type of the Data argument (must be serializable)</typeparam>
  public abstract class EventLogEntryBase<T>
  {
    /// <summary>
    /// Gets or sets the Event Data associated with the event log entry
    /// </summary>
    public T Data
    {
      get
      {
        // When T is a non-nullable value type, this check always succeeds, so Data returns the
        // stored value and never reads the record.
        if (this.data != null)
        {
          return this.data;
        }
        
        // Without a record, Data is whatever was set, or default(T).
        if (this.Record == null)
        {
          return this.data;
        }

        this.LazyLoadData();

        return this.data;
      }

      set
      {
        this.data = value;
      }
    }

    /// <summary>
    /// Gets or sets the ID of the event log entry
    /// </summary>
    public long? InstanceId
    {
      get
      {
        // A value set explicitly wins. Otherwise the record ID is read from the record once and
        // then cached.
        if (this.recordID.HasValue == false)
        {
          if (this.Record == null)
          {
            return this.recordID;
          }
          
          this.recordID = this.Record.RecordId;
        }

        return this.recordID;
      }

      set
      {
        this.recordID = value;
      }
    }

    /// <summary>
    /// Gets or sets the log entry level
    /// </summary>
    public EventLogLevel Level
    {
      get
      {
        if (this.level.HasValue == false)
        {
          // Level has no null-Record fallback. With no level set, it requires a Record.
          this.level = this.Record.GetEventLogLevel();
        }

        return this.level.Value;
      }

      set
      {
        this.level = value;
      }
    }

    /// <summary>
    /// Gets or sets the name of the machine which generated the log entry
    /// </summary>
    public string MachineName
    {
      get
      {
        if (this.machineName != null)
        {
          return this.machineName;
        }
        
        if (this.Record == null)
        {
          return this.machineName;
        }

        this.machineName = this.Record.MachineName;

        return this.machineName;
      }

      set
      {
        this.machineName = value;
      }
    }

    /// <summary>
    /// Gets or sets the log entry message
    /// </summary>
    public string Message
    {
      get
      {
        // A blank or whitespace message counts as unset and is read from the record again on each
        // access.
        if (string.IsNullOrWhiteSpace(this.message) == false)
        {
          return this.message;
        }
        
        if (this.Record != null)
        {
          this.message = this.Record.FormatDescription();
          // When the record has no formatted description, the first property's value stands in for
          // the message.
          if (string.IsNullOrEmpty(this.message) && (this.Record.Properties.Count > 0))
          {
            this.message = this.Record.Properties[0].Value.ToString();
          }
        }

        // Message never returns null. It returns an empty string when nothing is found.
        if (this.message == null)
        {
          this.message = string.Empty;
        }

        return this.message;
      }

      set
      {
        this.message = value;
      }
    }

    /// <summary>
    /// Gets or sets the original raw event data from which the log entry was built
    /// </summary>
    [XmlIgnore]
    public EventRecord Record
    {
      get
      {
        return this.record;
      }
      
      set
      {
        this.record = value;
      }
    }

    /// <summary>
    /// Gets or sets the log entry source
    /// </summary>
    public string Source
    {
      get
      {
        if (this.source != null)
        {
          return this.source;
        }
        
        if (this.Record == null)
        {
          return this.source;
        }

        // Source holds the record's LogName.
        this.source = this.Record.LogName;

        return this.source;
      }

      set
      {
        this.source = value;
      }
    }

    /// <summary>
    /// Gets or sets the date/time when the log entry was created
    /// </summary>
    public DateTime? TimeCreated
    {
      get
      {
        if (this.timeCreated.HasValue)
        {
          return this.timeCreated;
        }
        
        if (this.Record == null)
        {
          return this.timeCreated;
        }

        this.timeCreated = this.Record.TimeCreated;
        
        return this.timeCreated;
      }

      set
      {
        this.timeCreated = value;
      }
    }
    
    /// <summary>
    /// Loads all lazy-loaded data
    /// </summary>
    public void LoadAllDetails()
    {
      // isAllLoaded is set only in LazyLoadData, so until data has been loaded from a record,
      // every call reads all getters again.
      if (this.isAllLoaded)
      {
        return;
      }
      
      // Reading every getter copies the values out of Record into fields. Record is XmlIgnore, so
      // this must happen before serialization for those values to be kept.
      var levelDummy = this.Level;
      var timeCreatedDummy = this.TimeCreated;
      var sourceDummy = this.Source;
      var instanceIdDummy = this.InstanceId;
      var machineNameDummy = this.MachineName;
      var messageDummy = this.Message;
      var dataDummy = this.Data;
    }

    /// <summary>
    /// Deserializes the log entry data containted in the specified byte array
    /// </summary>
    /// <param name="pData">An array of bytes containing the raw log entry data to be deserialized back into this.Data</param>
    /// <returns>An object of type T representing the deserialized log entry data</returns>
    public abstract T DeserializeData(byte[] pData);

    /// <summary>
    /// Loads the log entry data and sets the "isAllLoaded" flag
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    private void LazyLoadData()
    {
      // This is checked again because the method is synchronized on the instance, and another
      // thread may have loaded the data while this one waited.
      if (this.data != null)
      {
        return;
      }
      
      // The flag is set before the properties are read, so a record with no raw data, or one whose
      // deserialization throws, still counts as loaded.
      this.isAllLoaded = true;

      // Raw event data is expected at property index 1. Fewer properties, or a value that is not a
      // byte array, leaves Data unchanged.
      if (this.Record.Properties.Count > 1)
      {
        byte[] rawData = this.Record.Properties[1].Value as byte[];
        if (rawData != null)
        {
          this.Data = this.DeserializeData(rawData);
        }
      }
    }

    private T data;
    private bool isAllLoaded;
    private long? recordID;
    private EventLogLevel? level;
    private string machineName;
    private string message;
    private string source;
    private DateTime? timeCreated;
    private EventRecord record;
  }
}
