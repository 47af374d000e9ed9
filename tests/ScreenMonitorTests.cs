/*
 * Tests that settings XML loading leaves both setting lists null on a malformed file and fills
 * both sections from a valid one, and that the MQTT client delivers only its own topic's messages
 * and raises Disconnected when nothing listens. The client tests need a broker on loopback at
 * BrokerPort and the mosquitto_pub command on the path. MonitorSetting keeps static state, so the
 * order of loads within the first test matters.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ICMQTT;
using ScreenMonitor.Common;
using Xunit;

namespace Tests
{
    public class ScreenMonitorTests
    {
        /// <summary>
        /// The second Scale gives only line and IP, so its port and uid are expected to fall back
        /// to 0 and "". Both show values, "true" and "True", are expected back as "TRUE". The
        /// scaleType "a:b:c:d,e:f:g:h" is expected to split on commas and then colons into two
        /// arrays of four.
        /// </summary>
        private const string Settings = @"<ScaleSetting>
  <ScreenScales show=""true"" num=""2"">
    <Scale line=""1"" IP=""127.0.0.1"" port=""1883"" uid=""u"" pwd=""p"" SubTopic=""monitor/json/M/1/#"" format=""json"" />
    <Scale line=""2"" IP=""127.0.0.1"" />
  </ScreenScales>
  <MonitorScalesF show=""True"" num=""1"">
    <MonitorScale lineNo=""1"" scaleType=""a:b:c:d,e:f:g:h"" port=""1884"" />
  </MonitorScalesF>
</ScaleSetting>";

        [Fact]
        public void MonitorSettingReadsBothSectionsAndKeepsDefaultsOnABrokenFile()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ScaleSetting.xml");
            // The truncated XML cannot parse; the load must not throw and must leave both lists
            // null.
            File.WriteAllText(path, "<ScaleSetting><ScreenScales");
            MonitorSetting.GetMainScalesSettingXml();
            Assert.Null(MonitorSetting.screenScales.scalesMQTTList);
            Assert.Null(MonitorSetting.monitorScaleF.monitorScales);

            File.WriteAllText(path, Settings);
            MonitorSetting.GetMainScalesSettingXml();
            // monitorScaleF is checked only after this second loader has run on the valid file.
            MonitorSetting.GetTabScalesFSettingXml();
            var lines = MonitorSetting.screenScales.scalesMQTTList;
            Assert.Equal("TRUE", MonitorSetting.screenScales.show);
            Assert.Equal(2, lines.Count);
            Assert.Equal(new object[] { "1", 1883, "u", "p", "monitor/json/M/1/#" }, new object[] { lines[0].line, lines[0].port, lines[0].uid, lines[0].pwd, lines[0].SubTopic });
            Assert.Equal(0, lines[1].port);
            Assert.Equal("", lines[1].uid);

            var scale = Assert.Single(MonitorSetting.monitorScaleF.monitorScales);
            Assert.Equal("TRUE", MonitorSetting.monitorScaleF.show);
            Assert.Equal(new[] { new[] { "a", "b", "c", "d" }, new[] { "e", "f", "g", "h" } }, scale.scaleTypes);
            Assert.Equal(1884, scale.port);
        }

        private static int BrokerPort()
        {
            // MQTT_PORT overrides the default 1883; a non-numeric value makes int.Parse throw.
            return int.Parse(Environment.GetEnvironmentVariable("MQTT_PORT") ?? "1883");
        }

        private static void Publish(string topic, string message)
        {
            var start = new ProcessStartInfo("mosquitto_pub", string.Format("-h 127.0.0.1 -p {0} -t {1} -m '{2}'", BrokerPort(), topic, message)) { UseShellExecute = false };
            using (Process publish = Process.Start(start))
            {
                publish.WaitForExit();
                // A non-zero exit code means the publish itself failed, so the test stops here
                // rather than waiting on a message.
                Assert.Equal(0, publish.ExitCode);
            }
        }

        [Fact]
        public void ClientReceivesTheMessagesOfItsTopicOnly()
        {
            var connected = new ManualResetEventSlim();
            var messages = new BlockingCollection<string>();
            var client = new ICClient(new ClientOptions { clientId = Guid.NewGuid().ToString(), IP = "127.0.0.1", port = BrokerPort() }, "monitor/json/M/7/WoSchedule");
            client.Connected += () => connected.Set();
            client.MessageReceived += message => messages.Add(message);
            // Publishing only after Connected ensures the subscription is in place before any
            // message is sent.
            Assert.True(connected.Wait(5000));

            Publish("monitor/json/M/8/WoSchedule", "other line");
            Publish("monitor/json/M/7/WoSchedule", "[{\"FormulaName\":\"胶料\"}]");
            string received;
            Assert.True(messages.TryTake(out received, 5000));
            Assert.Equal("[{\"FormulaName\":\"胶料\"}]", received);
            Assert.False(messages.TryTake(out received, 500));
        }

        [Fact]
        public void ClientReportsDisconnectedWhenNoBrokerListens()
        {
            // Port 0 makes the OS pick a free port; stopping the listener leaves that port closed,
            // so the connection attempt fails.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var disconnected = new ManualResetEventSlim();
            var client = new ICClient(new ClientOptions { clientId = "closed", IP = "127.0.0.1", port = port }, "monitor/json/M/7/WoSchedule");
            client.Disconnected += () => disconnected.Set();
            Assert.True(disconnected.Wait(5000));
        }
    }
}
