/*
 * Checks three things about the system configuration kept by the static Initializator: a
 * configuration written to its file reads back, Initializator keeps its own copy rather than the
 * caller's object, and on read an unparsable file is replaced by a default. Because the class is
 * in the Gadget collection, its tests run one at a time with the other tests of that collection.
 */
using System.IO;
using com.galnoria.jaltelix.Configuration;
using com.galnoria.jaltelix.Core;
using com.galnoria.jaltelix.IoLinkMasters.Gadget.ConnectionConfiguration;
using Xunit;

namespace iqToolCore.Tests.Core
{
    [Collection("Gadget")]
    public class InitializatorTests
    {
        /// <summary>
        /// The corrupt-file test writes here and expects ReadSystemConfig to rewrite this same
        /// file, so the path has to match the one Initializator reads.
        /// </summary>
        private static readonly string ConfigurationFile =
            Path.Combine(Path.GetDirectoryName(typeof(Initializator).Assembly.Location), SystemConfiguration.SystemConfigurationFilePath);

        [Fact]
        public void WrittenConfigurationReadsBack()
        {
            Initializator.WriteSystemConfig(SystemConfiguration.CreateDefault());
            Initializator.WriteConnectionConfiguration(new GadgetConnectionConfiguration
            {
                LastCommunication = CommunicationTypes.EthernetPort,
                IPAddress = "127.0.0.2",
                TcpPort = 6000
            });
            // Clearing the value held in memory means the asserts below can only pass on what
            // ReadSystemConfig loads from the file, not on what was just written.
            Initializator.SystemConfig = null;

            Initializator.ReadSystemConfig();

            Assert.Equal(CommunicationTypes.EthernetPort, Initializator.SystemConfig.ConnectionConfiguration.LastCommunication);
            Assert.Equal("127.0.0.2", Initializator.SystemConfig.ConnectionConfiguration.IPAddress);
            Assert.Equal(6000, Initializator.SystemConfig.ConnectionConfiguration.TcpPort);
            Assert.NotNull(Initializator.SystemConfig.Settings);
        }

        [Fact]
        public void WrittenConfigurationIsKeptAsACopy()
        {
            SystemConfiguration written = SystemConfiguration.CreateDefault();
            Initializator.WriteSystemConfig(written);

            // The caller's object is changed after the write; if Initializator held that same
            // object, both asserts below would see the new values.
            written.Settings.TracePathFolder = "elsewhere";
            written.Settings.SavePd2File = true;

            Assert.NotEqual("elsewhere", Initializator.SystemConfig.Settings.TracePathFolder);
            Assert.False(Initializator.SystemConfig.Settings.SavePd2File);
        }

        [Fact]
        public void CorruptFileIsReplacedByTheDefault()
        {
            File.WriteAllText(ConfigurationFile, "<SystemConfiguration><broken");

            Initializator.ReadSystemConfig();

            // The test expects the default to report SerialPort, so this shows the broken file was
            // dropped rather than partly read.
            Assert.Equal(CommunicationTypes.SerialPort, Initializator.SystemConfig.ConnectionConfiguration.LastCommunication);
            // The file itself is rewritten with well-formed content, not only the value in memory.
            Assert.Contains("<SystemConfiguration", File.ReadAllText(ConfigurationFile));
            Assert.DoesNotContain("<broken", File.ReadAllText(ConfigurationFile));
        }
    }
}
