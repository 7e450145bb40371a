using System;
using System.Collections.Generic;
using System.IO;
using Jam.ExtensionMethods;
using Jam.Reflection;
using Xunit;

namespace Jam.Tests
{
    public class SharedHelpersTests : IDisposable
    {
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "JamSharedHelpers_" + Guid.NewGuid().ToString("N"));

        public SharedHelpersTests()
        {
            Directory.CreateDirectory(mFolder);
        }

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        private class ByReference : MarshalByRefObject
        {
        }

        [Serializable]
        public class Node
        {
            public string Name { get; set; }
            public List<string> Items { get; set; } = new List<string>();
        }

        // The tree is copied into the target parent; a second copy to the same place fails.
        [Fact]
        public void DirectoryCopyToCopiesTheTreeAndRefusesAnExistingTarget()
        {
            var lSource = Directory.CreateDirectory(Path.Combine(mFolder, "src"));
            Directory.CreateDirectory(Path.Combine(lSource.FullName, "sub"));
            File.WriteAllText(Path.Combine(lSource.FullName, "sub", "a.txt"), "A");
            string lTarget = Path.Combine(mFolder, "dst");

            DirectoryInfo lCopy = lSource.CopyTo(lTarget);

            Assert.Equal(Path.Combine(lTarget, "src"), lCopy.FullName);
            Assert.Equal("A", File.ReadAllText(Path.Combine(lCopy.FullName, "sub", "a.txt")));
            Assert.Throws<IOException>(() => lSource.CopyTo(lTarget));
        }

        // The Windows version checks say false on this machine.
        [Fact]
        public void OsVersionChecksAreFalseOffWindows()
        {
            Assert.False(Environment.OSVersion.IsVistaOrLater());
            Assert.False(Environment.OSVersion.IsWindows7WindowsServer2008R2OrNewer());
        }

        // The function runs in a throw-away domain; a by-reference result is refused.
        [Fact]
        public void AppDomainExecutorRunsTheFunctionAndRefusesByReferenceResults()
        {
            Assert.Equal(10, AppDomainExecutor.Execute(5, x => x * 2));
            Assert.Throws<ArgumentException>(() => AppDomainExecutor.Execute(() => new ByReference()));
        }

        // Type, message and inner messages, without the hidden separators; TestException
        // reads its text under the designer's key.
        [Fact]
        public void PrintableExceptionTextsHoldTypeAndMessages()
        {
            string lText = PrintableException.BuildString(new InvalidOperationException("outer", new TestException("inner")), true);

            Assert.StartsWith("System.InvalidOperationExceptionouter", lText);
            Assert.Contains("inner" + Environment.NewLine + "TestException", lText);
            Assert.Equal("This is a CYSAREN Software test exception.", new TestException().Message);
        }

        // The order follows StrCmpLogicalW (shlwapi); the null rules are decided before that call.
        [Fact]
        public void LogicalComparerOrdersNullFirst()
        {
            var lComparer = new LogicalComparer();

            Assert.Equal(0, lComparer.Compare(null, null));
            Assert.True(lComparer.Compare(null, "a") < 0);
            Assert.True(lComparer.Compare("a", null) > 0);
            Assert.False(lComparer.Equals("Folder8", "Folder10"));
        }

        // Deep copies through the binary and the XML serializers, XML and binary (Base64)
        // round trips, and property access by name.
        [Fact]
        public void ReflectionUtilsCloneSerializeAndAccessByName()
        {
            var lNode = new Node { Name = "n", Items = { "a" } };

            foreach (var lCopy in new[] { ReflectionUtils.Clone(lNode), ReflectionUtils.Clone(lNode, (Type[])null),
                                          ReflectionUtils.DeserializeFromXML<Node>(ReflectionUtils.SerializeAsXML(lNode)),
                                          (Node)ReflectionUtils.DeserializeFromBinary(ReflectionUtils.SerializeAsBinary(lNode)) })
            {
                Assert.NotSame(lNode.Items, lCopy.Items);
                Assert.Equal("n", lCopy.Name);
                Assert.Equal(new[] { "a" }, lCopy.Items);
            }

            Assert.True(ReflectionUtils.SetOnObject(lNode, "Name", "m"));
            Assert.Equal("m", ReflectionUtils.GetFromObject(lNode, "Name"));
            // A method takes the value as its last argument.
            Assert.True(ReflectionUtils.SetOnObject(lNode.Items, "Add", "b"));
            Assert.Equal(new[] { "a", "b" }, lNode.Items);

            // A type cloned first alone is cloned later with the extra types it is given.
            ReflectionUtils.Clone(new Holder { Value = "s" }, (Type[])null);
            Assert.Equal("n", ((Node)ReflectionUtils.Clone(new Holder { Value = new Node { Name = "n" } }, new[] { typeof(Node) }).Value).Name);

            // An object held under its base type is duplicated with the fields of its own type.
            Node lDerived = new TaggedNode { Name = "d", Tag = "t" };
            Assert.Equal("t", ((TaggedNode)ReflectionUtils.DuplicateObject(lDerived)).Tag);
        }

        public class TaggedNode : Node
        {
            public string Tag { get; set; }
        }

        public class Holder
        {
            public object Value { get; set; }
        }

        // mscorlib is an assembly; a native ELF file and a file too short for the PE offsets
        // are not (neither throws).
        [Fact]
        public void IsAssemblyTellsManagedFromNativeAndShortFiles()
        {
            string lShort = Path.Combine(mFolder, "short.dll");
            File.WriteAllBytes(lShort, new byte[] { 0x4D, 0x5A, 0, 0 });

            Assert.True(AssemblyUtils.IsAssembly(typeof(object).Assembly.Location));
            Assert.False(AssemblyUtils.IsAssembly("/proc/self/exe"));
            Assert.False(AssemblyUtils.IsAssembly(lShort));
        }
    }
}
