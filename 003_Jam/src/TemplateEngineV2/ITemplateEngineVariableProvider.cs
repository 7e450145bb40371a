/*
 * Named, enumerable set of template variables for one SourceType; the indexer looks a variable up
 * by string, and Contains tests for it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Jam.TemplateEngineV2
{
    public interface ITemplateEngineVariableProvider : IEnumerable<ITemplateVariable>, IEnumerable
    {
        #region public members

        ITemplateVariable this[string pVariable] { get; }

        string Name { get; }

        Type SourceType { get; }

        #endregion

        #region public methods

        bool Contains(string pVariable);

        #endregion
    }
}
