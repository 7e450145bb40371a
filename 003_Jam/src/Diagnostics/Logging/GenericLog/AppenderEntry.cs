/*
 * Pairs a log appender with three filters (a minimum log level, a category and a set of source
 * types) and decides through IsResponsible whether a message should reach that appender. Every
 * shorter constructor passes to the four-argument one and defaults to level Error, an empty
 * category and no types. An empty type list or an empty category on the entry acts as a wildcard
 * that matches anything.
 */
using Jam.Diagnostics.Logging.GenericLog.Interfaces;
using Jam.ExtensionMethods;
using Jam.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jam.Diagnostics.Logging.GenericLog
{
    using LogLevel = Jam.Logging.LogLevel;

    public class AppenderEntry
    {
        /// <summary>
        /// Distinct types this entry accepts; when empty, messages from every type match.
        /// </summary>
        private readonly IList<Type> _mResponsibleTypes;

        public IList<Type> ResponsibleTypesList
        {
            get
            {
                return _mResponsibleTypes;
            }
        }

        public IGenericLogAppender Appender
        {
            get; set;
        }

        public LogLevel LogLevel
        {
            get; set;
        }

        public string Category
        {
            get; set;
        }

        public AppenderEntry(IGenericLogAppender pAppender) : this(pAppender, LogLevel.Error, string.Empty, new List<Type>()) { }
        public AppenderEntry(IGenericLogAppender pAppender, params Type[] pTypes) : this(pAppender, LogLevel.Error, string.Empty, pTypes.ToList()) { }
        public AppenderEntry(IGenericLogAppender pAppender, LogLevel pLevel) : this(pAppender, pLevel, string.Empty, new List<Type>()) { }
        public AppenderEntry(IGenericLogAppender pAppender, string pCategory) : this(pAppender, LogLevel.Error, pCategory, new List<Type>()) { }

        public AppenderEntry(IGenericLogAppender pAppender, LogLevel pLogLevel, string pCategory)
            : this(pAppender, pLogLevel, pCategory, new List<Type>()) { }

        public AppenderEntry(IGenericLogAppender pAppender, LogLevel pLogLevel, string pCategory, IList<Type> pTypes)
        {
            this.Appender = pAppender;
            this.Category = pCategory;
            this.LogLevel = pLogLevel;
            // The list must exist before AddResponsibleTypes runs, because that method reads and
            // appends to it; a null pTypes simply leaves it empty.
            this._mResponsibleTypes = new List<Type>();

            if (pTypes != null)
            {
                this.AddResponsibleTypes(pTypes.ToArray());
            }
        }

        /// <summary>
        /// Appends each type only if it is not already present, so passing typeof(A) twice stores
        /// it once.
        /// </summary>
        public void AddResponsibleTypes(params Type[] pTypes)
        {
            for (int i = 0; i < pTypes.Length; i++)
            {
                Type type = pTypes[i];
                if (!this.ResponsibleTypesList.Contains(type))
                {
                    this.ResponsibleTypesList.Add(type);
                }
            }
        }

        public bool IsResponsible(Type pType, LogLevel pLogLevel, string pCategory)
        {
            // With no registered types any source type passes; otherwise the exact Type must be in
            // the list.
            bool responsibleTypes = this.ResponsibleTypesList.IsEmpty() || this.ResponsibleTypesList.Contains(pType);
            // Passes when the request has no category or the entry has a null or empty one;
            // otherwise the match ignores case, so "Db" matches "DB".
            bool category = string.IsNullOrEmpty(pCategory) || this.Category == null || this.Category.IsEmpty() || this.Category.Equals(pCategory, StringComparison.OrdinalIgnoreCase);
            // The entry's level is a lower bound, so an entry at Error accepts Error and any level
            // ordered above it in the enum.
            bool loglevel = pLogLevel >= this.LogLevel;

            return (responsibleTypes && category && loglevel);
        }
    }
}
