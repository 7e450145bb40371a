using System;
using System.Collections.Generic;
using Jam.TemplateEngine;
using Xunit;

namespace Jam.Tests
{
    /// <summary>
    /// The collection runs these tests one after another with the other classes in it, as they
    /// share TemplateEngineProcessor.Default and UserTextTemplateList.Instance.
    /// </summary>
    [Collection("TemplateEngine")]
    public class TemplateEngineTests
    {
        public class Person
        {
            public string Name { get; set; }
        }

        // The date of the built-in time template and a context object's property.
        [Fact]
        public void ApplyFillsTheDateAndAContextObjectsProperty()
        {
            string lBackup = TemplateEngineProcessor.Default.Apply("Backup_[$Date$].zip");
            string lHello = new TemplateEngineProcessor(typeof(Person)).Apply("Hi [$Person.Name$]", new Person { Name = "Alice" });

            Assert.Equal("Backup_" + DateTime.Now.ToString("yyyy-MM-dd") + ".zip", lBackup);
            Assert.Equal("Hi Alice", lHello);
        }

        // A user text template fills its variable.
        [Fact]
        public void ApplyFillsAUserTextTemplate()
        {
            var lTemplate = new UserTextTemplate { VariableName = "sig", Content = "Regards" };
            UserTextTemplateList.Instance.Add(lTemplate);
            try
            {
                Assert.Equal("Regards", TemplateEngineProcessor.Default.Apply("[$sig$]"));
            }
            finally
            {
                // The list is process-wide; a leftover template would answer [$sig$] in other
                // tests.
                UserTextTemplateList.Instance.Remove(lTemplate);
            }
        }

        // Slip: the unknown-template handler answered before the time template was asked.
        [Fact]
        public void UnknownTemplateHandlerIsAskedOnlyAfterEveryContextObject()
        {
            var lProcessor = new TemplateEngineProcessor(typeof(Person));
            lProcessor.GetValueForUnkownTemplate += pTemplate => "?";

            // Person answers the first, the time template [$Date$]; only [$Nope$] reaches the
            // handler and becomes "?".
            string lResult = lProcessor.Apply("[$Person.Name$] on [$Date$] [$Nope$]", new Person { Name = "Bob" });

            Assert.Equal("Bob on " + DateTime.Now.ToString("yyyy-MM-dd") + " ?", lResult);
        }

        // Slip: Apply appended the template objects to the caller's list on every call.
        [Fact]
        public void ApplyLeavesTheCallersListAsItWas()
        {
            var lObjects = new List<object> { new Person { Name = "Carol" } };
            var lProcessor = new TemplateEngineProcessor(typeof(Person));

            // [$Time$] makes Apply use its own template objects next to the caller's.
            string lFirst = lProcessor.Apply("[$Person.Name$] [$Time$]", lObjects);
            lProcessor.Apply("[$Person.Name$]", lObjects);

            Assert.StartsWith("Carol ", lFirst);
            Assert.DoesNotContain("[$", lFirst);
            // After two calls the caller's list still holds only Carol.
            Assert.Single(lObjects);
        }
    }
}
