/*
 * Checks how PropertyVault tells values read from the device apart from user edits, using three
 * properties built by hand. Values read from the device are committed, so only later edits, file
 * imports or resets show up in ResolveChanges, and UpdateVault commits a set of changes back.
 * xUnit builds a new instance, and with it a new vault, for each test.
 */
using System.Linq;
using System.Threading.Tasks;
using FMB.Portation;
using SerialPortWrapper.Response;
using UI.Core.Factory;
using UI.Core.Factory.DynamicProperties;
using Xunit;

namespace FMB.Configurator.Tests
{
    /// <summary>
    /// The rules of the parameters' dynamic properties, through PropertyVault's own methods. Its GenerateProperty
    /// publishes each property on the Messenger's binding bus (PresentationFramework, which Mono lacks), so the
    /// properties are put in the vault as GenerateProperty leaves them: reset to the spec default and committed.
    /// </summary>
    public class DynamicPropertyTests
    {
        private readonly PropertyVault _vault = new PropertyVault();

        // spec: <UiControl ParameterId="103" ParameterType="UInt16" Min="1" Max="3000" Default="1" />, ...
        private readonly UInt16DynamicProperty _sleepTimeout = new UInt16DynamicProperty("1", 1, 1, 3000) { Id = 103 };
        private readonly StringDynamicProperty _domain = new StringDynamicProperty("my.server.com", 55) { Id = 2004 };
        /// <summary>
        /// Default 7000 differs from the 8000 read and the 9000 override in the reset test.
        /// </summary>
        private readonly UInt16DynamicProperty _port = new UInt16DynamicProperty("7000", 1, 0, 65535) { Id = 2005 };

        public DynamicPropertyTests()
        {
            foreach (DynamicPropertyBase property in new DynamicPropertyBase[] { _sleepTimeout, _domain, _port })
            {
                property.ResetToDefault();
                property.Commit();
                _vault.DynamicProperties.Add(property.Id, property);
            }
        }

        [Fact]
        public async Task DeviceValuesAreCommittedAndOnlyUserEditsAreChanges()
        {
            // Before any device read, ResolveChanges lists all three ids, although each was reset
            // and committed.
            Assert.Equal(new[] { 103, 2004, 2005 }, _vault.ResolveChanges().Value.Keys.OrderBy(x => x));

            // Values arrive as text keyed by the id as text and are parsed to each property's
            // type, so "60" becomes (ushort)60.
            await _vault.UpdatePropertyVaultWithNewValues(new[] { new ResponseValue("103", "60"), new ResponseValue("2004", "fleet.example.com"), new ResponseValue("2005", "7001") });
            Assert.Equal((ushort)60, _sleepTimeout.Value);
            Assert.Equal("fleet.example.com", _domain.Value);
            Assert.Empty(_vault.ResolveChanges().Value);

            _port.UpdateValue("7002");
            var changes = _vault.ResolveChanges().Value;
            // Only the port edit is reported, with its value already converted to ushort.
            Assert.Equal((ushort)7002, Assert.Single(changes).Value);

            _vault.UpdateVault(changes);
            Assert.Empty(_vault.ResolveChanges().Value);
        }

        [Fact]
        public void FileValuesAreUserEditsOfTheValuesReadBefore()
        {
            // Committing the current values first makes the file the only source of changes.
            _vault.UpdateVault(_vault.GetCurrentValues().Value);
            var portation = new ConfigurationPortation();
            portation.ConfigurationPortationItems.Add(new ConfigurationPortationItem { Id = 103, Value = "1" });
            portation.ConfigurationPortationItems.Add(new ConfigurationPortationItem { Id = 2005, Value = "8000" });
            // Id 4242 is not in the vault; the single change asserted below shows it is skipped,
            // not added.
            portation.ConfigurationPortationItems.Add(new ConfigurationPortationItem { Id = 4242, Value = "1" });

            _vault.SetProperties(portation);

            // 103 is set to the value it already holds, so only 2005 counts as a change.
            Assert.Equal(2005, Assert.Single(_vault.ResolveChanges().Value).Key);
            Assert.Equal((ushort)8000, _port.Value);
        }

        [Fact]
        public async Task ResetToDefaultRestoresTheSpecDefaultAsAChange()
        {
            await _vault.UpdatePropertyVaultWithNewValues(new[] { new ResponseValue("2005", "8000") });

            // The reset moves the committed 8000 back to 7000, and 7000 is then reported as a
            // change.
            _port.ResetToDefault();

            Assert.Equal((ushort)7000, _port.Value);
            Assert.Equal((ushort)7000, Assert.Single(_vault.ResolveChanges().Value).Value);

            // The overload with a value replaces DefaultValue as well as the current value.
            _port.ResetToDefault("9000");
            Assert.Equal((ushort)9000, _port.Value);
            Assert.Equal((ushort)9000, _port.DefaultValue);
        }
    }
}
