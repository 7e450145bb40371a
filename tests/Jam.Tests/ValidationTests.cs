using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Jam.Observables;
using Jam.Validation;
using Xunit;

namespace Jam.Tests
{
    public class ValidationTests
    {
        // Single validators and a chain that stops at the first failure.
        [Fact]
        public void PortValidatorAndChainGiveResultObjects()
        {
            var lPort = new PortValidator();
            Assert.True(lPort.Validate(80).IsValid);
            var lResult = lPort.Validate(70000);
            Assert.False(lResult.IsValid);
            Assert.Contains("70000", lResult.Message);

            // The empty check comes first, so "" gets its message "empty" and the regex validator
            // never sees it; "(" passes that check and then fails as a pattern.
            var lChain = new ValidatorChain<string> { new StringIsNotNullOrEmptyValidator("empty"), new RegexValidator() };
            Assert.Equal("empty", lChain.Validate("").Message);
            Assert.False(lChain.Validate("(").IsValid);
            // The non-generic IValidator view of the chain takes the value as well.
            Assert.True(((IValidator)lChain).Validate("a+").IsValid);
        }

        // The range messages are built from two resource texts with the value and the bounds.
        [Fact]
        public void MinMaxValidatorNamesTheViolatedBounds()
        {
            // With both bounds set the message names the range; with only a maximum it names just
            // that bound.
            Assert.Equal("Value 5 should be between 10 and 20.", new MinMaxValidator(10, 20).Validate(5).Message);
            // A long value is checked the same way as an int.
            Assert.Equal("Value 30 should be less than or equal to 20.", new MinMaxValidator(null, 20).Validate(30L).Message);
            // The minimum is inclusive: 10 with minimum 10 passes.
            Assert.True(new MinMaxValidator(10, null).Validate(10).IsValid);
            // Without either bound there is nothing to check, so construction itself throws.
            Assert.Throws<InvalidOperationException>(() => new MinMaxValidator(null, null));
        }

        // Lists of hosts and addresses, one message line per bad entry.
        [Fact]
        public void MultiValidatorsReportEachBadEntry()
        {
            // Only the bad entry gets a line; the valid address adds nothing to the message.
            var lResult = new MultiIPv4AddressValidator().Validate("192.168.0.1; 10.0.0.300");
            Assert.False(lResult.IsValid);
            Assert.Equal("'10.0.0.300' is not a valid IPv4 address.", lResult.Message);
            // An empty list has no bad entries and is valid.
            Assert.True(new MultiIPv4AddressValidator().Validate("").IsValid);

            // Comma and semicolon both separate entries and spaces around them are dropped; a
            // leading hyphen or an underscore is rejected.
            var lHosts = new MultiHostnameValidator().Validate("host-a, -bad;ok.example.org;under_score");
            Assert.Equal(new[] { "'-bad' is not a valid host name.", "'under_score' is not a valid host name." },
                         lHosts.Message.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
            // IPv6 and IPv4 entries may be mixed.
            Assert.True(new MultiIPAddressValidator().Validate("::1, 10.1.2.3").IsValid);
        }

        // An IPv4 address needs four dotted parts: IPAddress.TryParse reads "10" as 0.0.0.10.
        [Fact]
        public void IPv4ValidatorsNeedFourParts()
        {
            Assert.False(new Jam.Validation.IPv4AddressValidator().Validate("10").IsValid);
            Assert.False(new Jam.Validation.IPv4AddressValidator().Validate("::1").IsValid);
            // The general IP validator also rejects fewer than four dotted parts.
            Assert.False(new Jam.Validation.IPAddressValidator().Validate("1.2.3").IsValid);
            Assert.False(new Jam.Validators.IPv4AddressValidator().IsValid("10"));
            Assert.False(new Jam.Validators.IPAddressValidator().IsValid("10"));
            Assert.True(new Jam.Validators.IPv4AddressValidator().IsValid("10.0.0.1"));
            var lV6 = new Jam.Validators.IPv6AddressValidator();
            // After a failure ErrorMessage holds the text for the rejected value.
            Assert.False(lV6.IsValid((object)"10.0.0.1"));
            Assert.Equal("'10.0.0.1' is not a valid IPv6 address.", lV6.ErrorMessage);
        }

        // IsValid + ErrorMessage validators.
        [Fact]
        public void PathValidatorsSetErrorMessage()
        {
            var lValidator = new Jam.Validators.FilePathValidator();
            string lDir = Path.GetTempPath();
            // A path ending in a separator names a directory, not a file.
            Assert.False(lValidator.IsValid(lDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? lDir : lDir + Path.DirectorySeparatorChar));
            Assert.Equal("The path does not name a file.", lValidator.ErrorMessage);
            Assert.True(lValidator.IsValid(Path.Combine(lDir, "a.txt")));
            // A non-string value fails with its own message, replacing the earlier one.
            Assert.False(lValidator.IsValid((object)42));
            Assert.Equal("The value is not a string.", lValidator.ErrorMessage);
            // An embedded NUL makes the path invalid.
            Assert.False(new Jam.Validators.DirectoryPathValidator().IsValid("a\0b"));
        }

        public class Person : ObservableObject
        {
            private string _nickname;

            public Person()
            {
                // Rule with a fixed message.
                ValidationRules.Add(() => Name, v => !string.IsNullOrEmpty(v), "required");
                // Rule whose message is built from the value.
                ValidationRules.Add(() => Nickname, v => !string.IsNullOrEmpty(v), v => "nickname required");
            }

            public string Name { get => GetValue<string>(); set => SetValue(value); }

            // Not stored through SetValue: a plain field and a change notice.
            public string Nickname { get => _nickname; set { _nickname = value; OnPropertyChanged(); } }
        }

        // A bindable object validates on change and publishes errors.
        [Fact]
        public void ObservableObjectValidatesOnChange()
        {
            var lPerson = new Person();
            var lChanged = new List<string>();
            lPerson.ErrorsChanged += (s, e) => lChanged.Add(e.PropertyName);

            lPerson.Name = "x";
            // Both writes change the value, so the rule runs on each; the second breaks it.
            lPerson.Name = "";
            Assert.Contains("Name", lChanged);
            Assert.True(lPerson.HasErrors);
            Assert.Equal(new[] { "required" }, lPerson.GetErrors("Name").Cast<ValidationError>().Select(e => e.Message));

            // A valid value clears the errors, and GetErrors then gives an empty sequence rather
            // than null.
            lPerson.Name = "Ann";
            Assert.False(lPerson.HasErrors);
            Assert.Empty(lPerson.GetErrors("Name").Cast<object>());
        }

        // A property that is not stored through SetValue is validated against its getter's value.
        [Fact]
        public void ObservableObjectValidatesPlainPropertiesByGetter()
        {
            // The initializer runs after the constructor, so the rules are already in place when
            // Nickname is set.
            var lPerson = new Person { Nickname = "" };
            Assert.Equal(new[] { "nickname required" }, lPerson.GetErrors("Nickname").Cast<ValidationError>().Select(e => e.Message));
            lPerson.Nickname = "x";
            Assert.False(lPerson.HasErrors);
        }
    }
}
