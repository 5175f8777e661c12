/*
 * Checks each feature end to end: every test starts the program, drives the LFS host with
 * connections, chat, clicks and player events, and waits for the packets and commands it prints.
 * Expect matches by substring and in any order, so a test checks only the parts of each line it
 * names. Lines the host printed but no Expect asked for stay queued and turn up as unmatched lines
 * in the next call.
 */
using Xunit;

namespace OvalRaceControl.Tests
{
    // One test a feature, each through the program started as a user starts it
    public class FeatureTests
    {
        [Fact]
        public void StartConnectsAsksForConnectionsAndPlayersAndShowsTheirStatus()
        {
            using Race race = new Race();
            race.Launch();
            // The handshake and the requests for connections and players come first. Then status
            // buttons go to each connection, here pit lane (52) to UCID 1 and track (51) to UCID
            // 2.
            race.Expect("ISI admin=racecontrol prefix=! name=Race Control Sy flags=16 interval=1000", "TINY 13 reqi=1", "TINY 14 reqi=1",
                "BTN ucid=1 id=52 L=70 T=1 W=30 H=6 style=20 Pit lane open", "BTN ucid=2 id=51 L=100 T=1 W=30 H=6 style=20 Track green");
        }

        [Fact]
        public void ConnectionsAreRememberedRenamedAndForgotten()
        {
            using Race race = new Race().Start();
            // A connection that joins later gets both status buttons, like those present at start.
            race.Host.NewConnection(3, "carol", "Carol", true);
            race.Expect("BTN ucid=3 id=52", "BTN ucid=3 id=51");
            race.Host.Rename(3, "Caroline");
            // UCID 1 leaves, so Carol is the only admin left to receive the alert below.
            race.Host.ConnectionLeave(1);
            race.Host.Chat(3, "!sc");
            race.Host.Chat(3, "!help");
            // The alert uses the renamed Caroline, and nothing may go to UCID 1 once it has left.
            Assert.DoesNotContain(race.Expect("MTC ucid=3 Caroline is alerting the admins", "BTN ucid=3 id=50"), line => line.StartsWith("MTC ucid=1"));
        }

        [Fact]
        public void HelpShowsTheHelpFileUntilOk()
        {
            using Race race = new Race().Start();
            race.Host.Chat(2, "!help");
            // Help file lines become buttons from id 0, each 5 units lower: id 5 sits at T = 10 +
            // 5 × 5 = 35.
            race.Expect("BTN ucid=2 id=50 L=20 T=40 W=20 H=10 style=44 OK", "BTN ucid=2 id=0 L=20 T=10 W=160 H=5 style=81 Race Control System",
                "BTN ucid=2 id=5 L=20 T=35 W=160 H=5 style=83 Type !admin for the admin panel");
            race.Host.Click(2, 50);
            // Clicking OK (id 50) deletes every help line button and the OK button itself.
            race.Expect("BFN ucid=2 id=0", "BFN ucid=2 id=5", "BFN ucid=2 id=50");
        }

        [Fact]
        public void AlertTellsTheAdmins()
        {
            using Race race = new Race().Start();
            race.Host.Chat(2, "!sc");
            // The sender gets a confirmation, and each admin gets a message naming the sender.
            race.Expect("MTC ucid=2 Alert sent to the admins", "MTC ucid=1 Bob is alerting the admins");
        }

        [Fact]
        public void RaceControlPanelOpensForAnAdminAndCloses()
        {
            using Race race = new Race().Start();
            race.Host.Chat(1, "!rc");
            // Button 63 is the one that closes the panel again.
            race.Expect("BTN ucid=1 id=63", "BTN ucid=1 id=53", "BTN ucid=1 id=68", "BTN ucid=1 id=67");
            race.Host.Click(1, 63);
            race.Expect("BFN ucid=1 id=53", "BFN ucid=1 id=63", "BFN ucid=1 id=68");
        }

        [Fact]
        public void TrackConditionIsAnnouncedAndShown()
        {
            using Race race = new Race("hide on green=true").Start();
            // Each condition button sends a message and an RCM, clears the RCMs and redraws the
            // track status for UCID 255, the InSim address for every connection.
            foreach ((byte button, string message, string status) in new[] {
                ((byte)56, "^3Full course yellow, hold position", "style=17 Track yellow"),
                ((byte)57, "^1Red flag, stop the race", "style=21 Track red"),
                ((byte)68, "^7Safety car in this lap, prepare to restart", "style=19 Safety car restart") })
            {
                race.Host.Click(1, button);
                race.Expect("MST /msg " + message, "MST /rcm " + message, "MST /rcm_all", "MST /rcc_all", "BTN ucid=255 id=51 L=100 T=1 W=30 H=6 " + status, "BTN ucid=255 id=52");
            }
            // Green (55) announces itself and deletes both status buttons for everyone.
            race.Host.Click(1, 55);
            race.Expect("MST /msg ^2Green flag, track clear", "MST /rcm ^2Green flag, track clear", "BFN ucid=255 id=51", "BFN ucid=255 id=52");
        }

        [Fact]
        public void PitLaneIsClosedAndOpened()
        {
            using Race race = new Race().Start();
            // Closing (54) and opening (53) the pit lane each announce the change and restyle the
            // shared pit lane button 52.
            race.Host.Click(1, 54);
            race.Expect("MST /msg ^1Pit lane closed", "MST /rcm ^1Pit lane closed", "BTN ucid=255 id=52 L=70 T=1 W=30 H=6 style=21 Pit lane closed");
            race.Host.Click(1, 53);
            race.Expect("MST /msg ^2Pit lane open", "MST /rcm ^2Pit lane open", "BTN ucid=255 id=52 L=70 T=1 W=30 H=6 style=20 Pit lane open");
        }

        [Fact]
        public void LeavingAClosedPitLaneGivesTheChosenPenalty()
        {
            using Race race = new Race().Start();
            race.Host.Click(1, 54);
            // Bob drives as player 7, so his pit lane events are linked to the username bob in the
            // penalty commands.
            race.Host.Join(2, 7);
            // The penalty buttons lie in two rows: 59 and 60 next to 58 at T=40, then 61 and 62 at
            // T=50.
            foreach ((byte button, string place, string command) in new[] {
                ((byte)59, "L=100 T=40", "/p_dt bob"), ((byte)60, "L=120 T=40", "/p_sg bob"),
                ((byte)61, "L=80 T=50", "/p_30 bob"), ((byte)62, "L=100 T=50", "/p_45 bob") })
            {
                race.Host.Click(1, button);
                // The chosen button is redrawn with style 27.
                race.Expect("BTN ucid=1 id=" + button + " " + place + " W=20 H=10 style=27");
                // Leaving a closed pit lane sends the chosen penalty command for that user and
                // tells the driver why.
                race.Host.Pitlane(7, 0);
                race.Expect("MST " + command, "MTC ucid=2 ^3Penalty: you used the pit lane while it was closed");
            }
            race.Host.Click(1, 58);
            // Choosing 58 marks it with 27 and redraws the other choices with 26, so only one
            // choice is marked at a time.
            race.Expect("id=58 L=80 T=40 W=20 H=10 style=27", "id=59 L=100 T=40 W=20 H=10 style=26", "id=62 L=100 T=50 W=20 H=10 style=26");
        }

        [Fact]
        public void AdminPanelTogglesHardcoreAndYellowFlags()
        {
            using Race race = new Race().Start();
            race.Host.Chat(1, "!admin");
            race.Expect("BTN ucid=1 id=69", "BTN ucid=1 id=70 L=60 T=50 W=20 H=10 style=29", "BTN ucid=1 id=71 L=80 T=50 W=20 H=10 style=29", "BTN ucid=1 id=72");
            // Each click switches the toggle's style between 29 and 28. Switching hardcore back
            // also clears its database.
            race.Host.Click(1, 70);
            race.Host.Click(1, 71);
            race.Expect("BTN ucid=1 id=70 L=60 T=50 W=20 H=10 style=28", "BTN ucid=1 id=71 L=80 T=50 W=20 H=10 style=28");
            race.Host.Click(1, 70);
            race.Host.Click(1, 71);
            race.Expect("BTN ucid=1 id=70 L=60 T=50 W=20 H=10 style=29", "MTC ucid=1 Hardcore database cleared", "BTN ucid=1 id=71 L=80 T=50 W=20 H=10 style=29");
            race.Host.Click(1, 72);
            race.Expect("BFN ucid=1 id=69", "BFN ucid=1 id=70", "BFN ucid=1 id=71", "BFN ucid=1 id=72");
        }

        [Fact]
        public void HardcoreQualifyingSpectatesWhoLeftOrPitted()
        {
            using Race race = new Race("enabled=true").Start();
            race.Host.Join(2, 7);
            race.Host.Spectate(7);
            race.Expect("MTC ucid=2 Hardcore Qualifying Mode has been enabled.");
            race.Host.Join(2, 7);
            // Rejoining after spectating is refused with /spec, with a note to the driver and to
            // the admins.
            race.Expect("MST /spec bob", "MTC ucid=2 You may not rejoin the qualifying/race session.", "MTC ucid=1 Bob^7 tried to rejoin after pitting");
            race.Host.Pits(7);
            race.Expect("MST /spec bob");
            // Reordering the grid clears the hardcore database, so bob may join again.
            race.Host.Reorder();
            race.Host.Join(2, 7);
            // This chat is a marker. Its reply arrives after any /spec the join could cause, so
            // the check below sees that /spec.
            race.Host.Chat(2, "!sc");
            Assert.DoesNotContain(race.Expect("MTC ucid=1 Hardcore database cleared", "MTC ucid=2 Alert sent"), line => line.Contains("/spec"));
        }

        [Fact]
        public void YellowFlagIsReportedWithItsSector()
        {
            using Race race = new Race().Start();
            // Button 71 switches yellow flag reports on, as the admin panel test shows.
            race.Host.Click(1, 71);
            race.Host.Join(2, 7);
            // Player 9's split and lap run alongside player 7's, so sectors must be kept for each
            // player separately.
            race.Host.Split(9, 1);
            race.Host.Lap(9);
            race.Host.Flag(9, true, 2);
            race.Host.Split(7, 2);
            // After split 2 the player is in sector 3, so the report names sector 2 + 1.
            race.Host.Flag(7, true, 2);
            race.Expect("MTC ucid=1 Bob^3 is causing a yellow flag in sector 3");
            race.Host.Lap(7);
            race.Host.Flag(7, true, 2);
            // A new lap resets the player to sector 1.
            race.Expect("MTC ucid=1 Bob^3 is causing a yellow flag in sector 1");
        }
    }
}
