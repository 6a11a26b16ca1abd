/*
 * Exercises three pieces of the driver's start-up: the emulator that turns clicked places into
 * positions, the ini-file reader, and the antenna catalogue read from the shipped definitions.
 * Every test inherits DriverTest, whose constructor initialises the host and resets its Params,
 * and whose Dispose disconnects any emulator or receiver still connected. The emulator test
 * subscribes to the driver's events before connecting and then polls with WaitFor until the wanted
 * values arrive. The other two tests call the library directly and assert on what it returns.
 */
using System;
using System.IO;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Driver.GPS;
using Brimeto.TELMELIX.Framework.Position;
using HostApp;
using Xunit;

namespace DriverTests
{
    /// <summary>The start: the driver initialised by the host example, the emulator, and the antenna catalogue.</summary>
    public class StartTests : DriverTest
    {
        [Fact]
        public void EmulatorSendsTheClickedPlacesAsPositions()
        {
            // Set by the position handler and read by WaitFor's polling loop; it stays null until
            // the first position event arrives.
            PositionUpdateEventArg lastPosition = null;
            int statusCount = 0, satCount = 0;
            // The handlers are attached before the emulator is connected, so its first events are
            // counted too.
            Gps.NewPositionData += (s, e) => lastPosition = e;
            Gps.NewStatusData += (s, e) => statusCount++;
            Gps.NewSatInfo += (s, e) => satCount++;

            // Option.Gps is not installed: the emulator is started behind that check, as its task does.
            Gps.ConnectToMouseAsGps(false, false, false, null);
            Assert.True(Gps.IsFakeGPS);
            foreach (var place in new[] { new NLLocation(4933100.0, 477700.0, 50.0), new NLLocation(4933250.5, 477912.25, 61.5) })
            {
                Gps.UpdateMouseClickedPosition(place);
                // Each place must come back within 0.006 in both x and y. For the second place, x
                // must lie between 4933250.494 and 4933250.506.
                WaitFor(() => lastPosition?.NewLoc != null && lastPosition.NewLoc.IsValid() &&
                              Math.Abs(lastPosition.NewLoc.x - place.x) < 0.006 && Math.Abs(lastPosition.NewLoc.y - place.y) < 0.006,
                        "a position at " + place);
            }
            // Status and satellite events only need to have arrived at least once; their contents
            // are not checked.
            WaitFor(() => statusCount > 0 && satCount > 0, "status and satellite events");

            Gps.DisconnectGps();
            Assert.False(Gps.IsFakeGPS);
            // After the emulator is disconnected, the test expects the location held by the last
            // event argument to read as invalid.
            Assert.False(lastPosition.NewLoc.IsValid());
        }

        [Fact]
        public void IniFileReadsSectionsTypedValuesAndDefaults()
        {
            string path = Path.GetTempFileName();
            // The file has two [Radio] sections, and the second sets Channel=9. It also has spaces
            // around '=' in "Spaced = 3" and a Serial of 4294967295, which is beyond Int32 and is
            // read with ReadUInt32.
            File.WriteAllText(path, "[Radio]\nChannel=7\nSerial=4294967295\nEnabled=true\nFrequency=464.5\nName=Base one\nSpaced = 3\n\n[Other]\nChannel=2\n\n[Radio]\nChannel=9\n");
            var ini = new NLIniFile();
            try
            {
                // A repeated section keeps the first; opening again reads the file anew.
                Assert.True(ini.Open(path));
                // Opening the same instance a second time must succeed too. The reads that follow
                // expect 7, so the first [Radio] section still wins after the file is read anew.
                Assert.True(ini.Open(path));
                Assert.Equal(7, ini.ReadInt32("Radio", "Channel", 0));
                Assert.Equal(3, ini.ReadInt32("Radio", "Spaced", 0));
                Assert.Equal(uint.MaxValue, ini.ReadUInt32("Radio", "Serial", 0));
                Assert.True(ini.ReadBool("Radio", "Enabled", false));
                Assert.Equal(464.5, ini.ReadDouble("Radio", "Frequency", 0));
                Assert.Equal("Base one", ini.ReadString("Radio", "Name", null));
                Assert.Equal(2, ini.ReadInt32("Other", "Channel", 0));
                // A missing key and a missing section both return the default that is passed in.
                Assert.Equal(-1, ini.ReadInt32("Radio", "Missing", -1));
                Assert.Equal("none", ini.ReadString("Missing", "Name", "none"));

                // Another file opened and closed leaves this one open.
                var other = new NLIniFile();
                Assert.True(other.Open(path));
                other.Close();
                // Closing a second instance opened on the same path must leave this instance's
                // values readable.
                Assert.Equal(7, ini.ReadInt32("Radio", "Channel", 0));
            }
            finally
            {
                ini.Close();
                // Runs even when an assertion fails, so the temporary file is always removed.
                File.Delete(path);
            }
        }

        [Fact]
        public void AntennaCatalogueComesFromTheShippedDefinitions()
        {
            // The catalogue must load successfully before any lookup by type or name.
            Assert.True(Antenna.LoadAntennaIniFile());

            // Only the type and the measure-to index are filled in. GetAntennaParameters completes
            // the rest through ref: the measure-to text for index 1 and the ini index, which
            // equals the type here.
            var sps985 = new GpsAPIWrapper.RTK_ANTENNAINFO { iType = 147, iMeasureTo = 1 };
            Antenna.GetAntennaParameters(ref sps985);
            Assert.Equal(GPS.rtkGPSQuickReleaseMeasureToText, sps985.strMeasureTo);
            Assert.Equal(147, sps985.iIniTypeIndex);
            Assert.Equal(GPS.rtkGPS985AntennaName, Antenna.AntennaName(147));

            var rox = new GpsAPIWrapper.RTK_ANTENNAINFO();
            // A lookup by name fills rox by ref and returns true. The name must match a shipped
            // definition exactly as written.
            Assert.True(Antenna.FindAntennaFromName("ROX1 Terrestrial 900MHz", ref rox));
            Assert.Equal(185, rox.iIniTypeIndex);
            Assert.Equal(GPS.rtkGPSStandardAntennaMeasureToText, Antenna.MeasureToName(185, 0));
            // An unknown name returns false. The rox filled by the earlier lookup is reused here.
            Assert.False(Antenna.FindAntennaFromName("No such antenna", ref rox));
        }
    }
}
