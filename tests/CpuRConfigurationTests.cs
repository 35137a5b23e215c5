/*
 * Round-trips card configuration files through SetConfiguration and GetConfiguration against a
 * CardServer on the loopback address, and checks how card status codes, a missing input file and a
 * protocol version mismatch surface as exceptions. xUnit builds a new instance for each test, so
 * each test gets its own temporary directory: the constructor creates it, Dispose deletes it with
 * everything in it, and the card's store and the input files live there.
 */
using System;
using System.IO;
using System.Net;
using ch.AlraBex.Xms.Server.CpuR.Modbus;
using ch.AlraBex.Xms.Server.CpuR.Modbus.GetConfiguration;
using ch.AlraBex.Xms.Server.CpuR.Modbus.SetConfiguration;
using CpuRCard;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Part 002 against the card stand-in on loopback; one class, so the card's port is used by
    /// one test at a time.
    /// </summary>
    public class CpuRConfigurationTests : IDisposable
    {
        /// <summary>
        /// The random name keeps the directories of separate test instances from colliding.
        /// </summary>
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public CpuRConfigurationTests()
        {
            Directory.CreateDirectory(m_directory);
        }

        public void Dispose()
        {
            Directory.Delete(m_directory, true);
        }

        private FileInfo WriteFile(string name, string content)
        {
            var path = Path.Combine(m_directory, name);
            File.WriteAllText(path, content);
            return new FileInfo(path);
        }

        [Fact]
        public void WrittenConfigurationIsReadBack()
        {
            using (new CardServer(Path.Combine(m_directory, "card.xml")))
            {
                // The second content has non-ASCII characters, so the round trip also checks that
                // the text encoding loses nothing; in.xml is overwritten on each pass.
                foreach (var content in new[] { "<config><slot id=\"1\" /></config>", "<config>\u00e9t\u00e9</config>" })
                {
                    SetConfiguration.Execute(WriteFile("in.xml", content), IPAddress.Loopback);
                    Assert.Equal(content, GetConfiguration.Execute(IPAddress.Loopback));
                }
            }
        }

        [Fact]
        public void CardErrorStatusIsRaisedWithItsText()
        {
            using (new CardServer(Path.Combine(m_directory, "card.xml")))
            {
                // Nothing has been written to card.xml yet, so the read is expected to fail with
                // FileNotFound.
                var read = Assert.Throws<ModbusException>(() => GetConfiguration.Execute(IPAddress.Loopback));
                Assert.Equal(ModbusStatus.FileNotFound, read.Status);

                // The unclosed element makes the card report ParsingError, and the exception
                // message is expected to carry the card's text.
                var write = Assert.Throws<ModbusException>(
                    () => SetConfiguration.Execute(WriteFile("bad.xml", "<config>"), IPAddress.Loopback));
                Assert.Equal(ModbusStatus.ParsingError, write.Status);
                Assert.NotEmpty(write.Message);
            }
        }

        [Fact]
        public void MissingFileRaisesArgumentException()
        {
            // No CardServer runs here, so the missing file is expected to be rejected before any
            // connection is made.
            Assert.Throws<ArgumentException>(
                () => SetConfiguration.Execute(new FileInfo(Path.Combine(m_directory, "none.xml")), IPAddress.Loopback));
        }

        [Fact]
        public void OtherProtocolVersionRaisesInvalidVersionException()
        {
            // The server announces a version one above the client's, which the read turns into
            // InvalidVersionException.
            using (new CardServer(Path.Combine(m_directory, "card.xml"), CardServer.PROTOCOL_VERSION + 1))
            {
                Assert.Throws<InvalidVersionException>(() => GetConfiguration.Execute(IPAddress.Loopback));
            }
        }
    }
}
