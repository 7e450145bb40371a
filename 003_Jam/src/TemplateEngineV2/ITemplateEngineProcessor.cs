/*
 * Processes template text against given objects, and takes variable providers through Register,
 * singly or as a sequence.
 */
using System.Collections.Generic;


namespace Jam.TemplateEngineV2
{
    public interface ITemplateEngineProcessor
    {
        string Process(string pText, params object[] pObjects);
        string Process(string pText, IEnumerable<object> pObjects);

        void Register(ITemplateEngineVariableProvider pVariableProvider);
        void Register(IEnumerable<ITemplateEngineVariableProvider> pVariableProviders);
    }
}
