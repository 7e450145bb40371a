/*
 * TemplateEngineSourceAttribute (1) and PublicProperties (2) are bit flags that combine to 3.
 */
using System;

namespace Jam.TemplateEngine
{
    [Flags]
    public enum TemplateEnumerationOptions
    {
        TemplateEngineSourceAttribute = 1,
        PublicProperties = 2
    }
}
