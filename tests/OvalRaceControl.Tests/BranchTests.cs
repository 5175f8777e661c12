using System.Linq;
using Xunit;

namespace OvalRaceControl.Tests
{
    // The rules that the features rest on: what must change nothing
    public class BranchTests
    {
        [Fact]
        public void ChatWithoutThePrefixAndAdminCommandsFromARacerChangeNothing()
        {
            using Race race = new Race().Start();
            race.Expect("BTN ucid=2 id=51");
            race.Host.Chat(2, "sc help admin rc");
            race.Host.Chat(2, "!rc");
            race.Host.Chat(2, "!admin");
            race.Host.Chat(1, "!sc");
            // Of the four chats only the !sc from ucid 1 gets an answer; text without the prefix,
            // and !rc or !admin from ucid 2, send nothing.
            Assert.Equal(new[] { "MTC ucid=1 Alert sent to the admins" }, race.Expect("MTC ucid=1 Alice is alerting the admins"));
        }

        [Fact]
        public void PitLaneButtonsAreIgnoredWhileGreenWithHideOnGreen()
        {
            using Race race = new Race("hide on green=true").Start();
            race.Host.Click(1, 54);
            race.Host.Click(1, 56);
            // The first click on 54 comes while the track is green and must not close the pit
            // lane; once 56 has taken the track off green, the same click does.
            Assert.DoesNotContain(race.Expect("MST /msg ^3", "BTN ucid=255 id=52 L=70 T=1 W=30 H=6 style=20 Pit lane open"), line => line.Contains("Pit lane closed"));
            race.Host.Click(1, 54);
            race.Expect("MST /msg ^1Pit lane closed");
        }

        [Fact]
        public void NoPenaltyWithThePitLaneOpenNoPenaltyChosenOrForAPlayerNotRacing()
        {
            using Race race = new Race().Start();
            race.Host.Join(2, 7);
            race.Host.Click(1, 59);
            race.Host.Pitlane(7, 0);
            race.Host.Click(1, 54);
            race.Host.Click(1, 58);
            race.Host.Pitlane(7, 0);
            race.Host.Click(1, 59);
            race.Host.Pitlane(7, 1);
            race.Host.Spectate(7);
            race.Host.Pitlane(7, 0);
            race.Host.Join(2, 7);
            race.Host.Pitlane(7, 0);
            race.Host.Chat(2, "!sc");
            // Plid 7 sends five pit-lane packets and only the last gives a penalty. Each earlier
            // one has the lane open, 58 chosen, fact 1 instead of 0, or the player spectating.
            Assert.Equal(new[] { "MST /p_dt bob" }, race.Expect("MTC ucid=2 Alert sent").Where(line => line.Contains("/p_")));
        }

        [Fact]
        public void NoYellowFlagReportWithWarningsOffOrTheTrackNotGreen()
        {
            using Race race = new Race().Start();
            race.Host.Join(2, 7);
            race.Host.Flag(7, true, 2);
            race.Host.Click(1, 71);
            race.Host.Click(1, 56);
            race.Host.Flag(7, true, 2);
            race.Host.Click(1, 55);
            race.Host.Flag(7, false, 2);
            race.Host.Flag(7, true, 1);
            race.Host.Flag(7, true, 2);
            race.Host.Chat(2, "!sc");
            // Only one report is expected, so warnings start off and the first yellow sends
            // nothing. Click 71 turns them on, and the next yellow comes while 56 has the track
            // off green. Of the flags after 55, the clear and the blue flag (type 1) send nothing,
            // and only the last yellow is reported.
            Assert.Equal(new[] { "MTC ucid=1 Bob^3 is causing a yellow flag in sector 1" }, race.Expect("MTC ucid=2 Alert sent").Where(line => line.Contains("yellow flag")));
        }

        [Fact]
        public void ABadConfigValueEndsWithTheConfigMessage()
        {
            using Race race = new Race("ButtonW=wide");
            Assert.Contains("Config.ini file missing, or option not formatted correctly.", race.Output());
        }
    }
}
