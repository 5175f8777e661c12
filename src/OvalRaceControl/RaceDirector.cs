/*
 * Connects to a race server over InSim, keeps a table of connected racers, and lets admins set the
 * track condition, open or close the pit lane, and choose a penalty for leaving a closed pit lane,
 * all through on-screen buttons. Main runs Config, then Setup, then Start, then Threading; each
 * step needs the one before it. Event handlers share trackCond, pitLane, penalty and the two admin
 * toggles, and they find racers by turning a player id into a connection id with getConnectionid.
 * Hardcore mode records racers who leave the track in hardcorequalDB and sends them to spectate if
 * they rejoin; a race reorder empties that table.
 */
using System;
using System.Threading;
using System.Collections;
using System.Reflection;

using FullMotion.LiveForSpeed.InSim;
using FullMotion.LiveForSpeed.InSim.Enums;
using FullMotion.LiveForSpeed.InSim.EventHandlers;
using FullMotion.LiveForSpeed.InSim.Events;


namespace OvalRaceControl
{
    class Program
    {
        /// <summary>
        /// Passed to handler.Configuration.UseTCP in Setup. Nothing else in the class changes it.
        /// </summary>
        private bool useTCP = true;
        /// <summary>
        /// One of 'g' (green), 'y' (yellow), 'r' (red) or 's' (restart), set by buttons 55, 56, 57
        /// and 68. Several checks compare it only against 'g'.
        /// </summary>
        private char trackCond = 'g';
        /// <summary>
        /// 'o' for open or 'c' for closed. It is set by buttons 53 and 54, and pit exit penalties
        /// are applied only while it is 'c'.
        /// </summary>
        private char pitLane = 'o';
        /// <summary>
        /// Selected pit exit penalty: 0 none, 1 drive-through, 2 stop and go, 30 or 45.
        /// handler_RaceTrackPlayerPitlane sends a command only for 1, 2, 30 and 45.
        /// </summary>
        private int penalty = 0;

        private string ip;
        private int port;
        private string adminPass;
        private char prefix;
        private byte numPlayers;
        /// <summary>
        /// Roughly how many seconds a race control message stays on screen. SendRCM waits rcmClear
        /// minus one seconds before clearing it.
        /// </summary>
        private int rcmClear;
        /// <summary>
        /// When true and the track is green, the two status buttons are removed and the pit open
        /// and close buttons (53 and 54) do nothing.
        /// </summary>
        private bool hideButton;
        private string pitClosedText;
        private string pitClosedButton;
        private string pitOpenText;
        private string pitOpenButton;
        private string trackGreenButton;
        private string trackYellowButton;
        private string trackRedButton;
        private string trackRestartButton;
        /// <summary>
        /// ButtonW, ButtonH, ButtonT and ButtonL place the PitLane status button. TrackCond sits
        /// directly to its right at ButtonL + ButtonW.
        /// </summary>
        private byte ButtonW;
        private byte ButtonH;
        private byte ButtonT;
        private byte ButtonL;
        private string greenTrackText;
        private string yellowTrackText;
        private string redTrackText;
        private string restartTrackText;
        /// <summary>
        /// Text to look for in a console message before the race control panel is shown. It is
        /// checked against lowercased text.
        /// </summary>
        private string adminCommand;
        private string penaltyMessage;
        private bool configHardcoreQual;
        /// <summary>
        /// Starts off. Only admin button 71 turns it on, which enables yellow flag reports to
        /// admins.
        /// </summary>
        private bool configYellowFlagWarn = false;
        /// <summary>
        /// Line count of the help file, set in Setup. It sizes the help array and bounds the loops
        /// that show and delete help buttons.
        /// </summary>
        private int helplines;
        private string helpfile;
        private string fgTitle;
        private string fgVersion;
        private string fgCompany;
      
        /// <summary>
        /// Single InSim connection. Every send, show and delete in the class goes through it.
        /// </summary>
        private InSimHandler handler = new InSimHandler();
        /// <summary>
        /// Maps a connection id (byte) to its lfsracer. Entries are added in
        /// handler_RaceTrackConnection and removed in handler_RaceTrackConnectionLeave. Connection
        /// 0 is never stored.
        /// </summary>
        private Hashtable racerDatabase = new Hashtable();
        /// <summary>
        /// Maps a connection id to a username for racers who left the track while hardcore mode was
        /// on. handler_RaceTrackPlayer scans its values to block rejoining.
        /// </summary>
        private Hashtable hardcorequalDB = new Hashtable();

        /// <summary>
        /// The numbers passed to these constructors are the button ids that handler_ButtonClick
        /// switches on. Ids 53 to 68 make up the race control panel and ids 69 to 72 the admin
        /// panel.
        /// </summary>
        private LfsButton OK = new LfsButton(50);
        private LfsButton PitLane = new LfsButton(52);
        private LfsButton TrackCond = new LfsButton(51);
        /// <summary>
        /// One button per help file line, with ids counting up from 0. Built in Setup.
        /// </summary>
        private LfsButton[] help;

        private LfsButton openPit = new LfsButton(53);
        private LfsButton closedPit = new LfsButton(54);
        private LfsButton greenTrack = new LfsButton(55);
        private LfsButton yellowTrack = new LfsButton(56);
        private LfsButton redTrack = new LfsButton(57);

        private LfsButton noPenalty = new LfsButton(58);
        private LfsButton dtPenalty = new LfsButton(59);
        private LfsButton sgPenalty = new LfsButton(60);
        private LfsButton thirtyPenalty = new LfsButton(61);
        private LfsButton fortyfivePenalty = new LfsButton(62);

        private LfsButton closeMenu = new LfsButton(63);
        private LfsButton header = new LfsButton(64);
        private LfsButton trackHeader = new LfsButton(65);
        private LfsButton pitHeader = new LfsButton(66);
        private LfsButton penaltyHeader = new LfsButton(67);

        private LfsButton restartTrack = new LfsButton(68);

        private LfsButton adminHeader = new LfsButton(69);
        private LfsButton adminHardcore = new LfsButton(70);
        private LfsButton adminYellowFlag = new LfsButton(71);
        private LfsButton adminClose = new LfsButton(72);


        /// <summary>
        /// Config must run before Setup, because Setup reads helpfile, the button geometry and the
        /// connection settings that Config loads. Threading keeps the main thread alive while
        /// events arrive; once it returns, Main ends.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                Program program = new Program();
                program.Config();
                program.Setup();
                program.Start();
                program.Threading();
            }
            catch (Exception e)
            {
                // Any exception that escapes setup is printed, and the program waits for Enter
                // before exiting with code 0.
                System.Console.WriteLine(e.Message);
                System.Console.WriteLine(e.StackTrace);
                System.Console.ReadLine();
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// Loads every setting from config.ini. Any missing or malformed value throws inside the
        /// try, and the program then prints the error and exits.
        /// </summary>
        public void Config()
        {
            try
            {
                INI.IniFile ini = new INI.IniFile("config.ini");
                ip = ini.IniReadValue("server", "ip");
                port = Convert.ToInt32(ini.IniReadValue("server", "port"));
                adminPass = ini.IniReadValue("server", "admin pass");
                // Convert.ToChar on a string throws unless the value is exactly one character.
                prefix = Convert.ToChar(ini.IniReadValue("server", "insim prefix"));
                helpfile = ini.IniReadValue("help", "file location");
                // Convert.ToBoolean accepts "true" or "false" in any letter case and throws on
                // anything else.
                configHardcoreQual = Convert.ToBoolean(ini.IniReadValue("hardcore qual", "enabled"));
                hideButton = Convert.ToBoolean(ini.IniReadValue("options", "hide on green"));
                rcmClear = Convert.ToInt32(ini.IniReadValue("options", "rcm clear"));
                adminCommand = ini.IniReadValue("options", "admin command");
                // Convert.ToByte throws OverflowException for values outside 0 to 255, and the
                // catch below then ends the program.
                ButtonW = Convert.ToByte(ini.IniReadValue("buttons", "ButtonW"));
                ButtonH = Convert.ToByte(ini.IniReadValue("buttons", "ButtonH"));
                ButtonT = Convert.ToByte(ini.IniReadValue("buttons", "ButtonT"));
                ButtonL = Convert.ToByte(ini.IniReadValue("buttons", "ButtonL"));
                pitClosedText = ini.IniReadValue("language translations", "pits closed message");
                pitClosedButton = ini.IniReadValue("language translations", "pits closed button");
                pitOpenText = ini.IniReadValue("language translations", "pits open message");
                pitOpenButton = ini.IniReadValue("language translations", "pits open button");
                greenTrackText = ini.IniReadValue("language translations", "track green message");
                yellowTrackText = ini.IniReadValue("language translations", "track yellow message");
                redTrackText = ini.IniReadValue("language translations", "track red message");
                trackGreenButton = ini.IniReadValue("language translations", "track green button");
                trackYellowButton = ini.IniReadValue("language translations", "track yellow button");
                trackRedButton = ini.IniReadValue("language translations", "track red button");
                trackRestartButton = ini.IniReadValue("language translations", "track restart button");
                restartTrackText = ini.IniReadValue("language translations", "track restart message");                
                penaltyMessage = ini.IniReadValue("language translations", "penalty text");

            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Config.ini file missing, or option not formatted correctly.");
                System.Console.WriteLine(ex.Message);
                System.Console.WriteLine(ex.StackTrace);
                System.Console.ReadLine();
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// Builds every button from the loaded settings, configures the InSim connection and
        /// subscribes the event handlers. The buttons are only set up here; they are shown later by
        /// event handlers.
        /// </summary>
        public void Setup()
        {
            byte btn = 0;
            System.IO.StreamReader read;
            System.IO.StreamReader helpReader;

            // Reads the help file twice: the first pass counts lines so the array can be sized,
            // and the second fills in the text. If the file cannot be opened, the program exits.
            try
            {
                read = System.IO.File.OpenText(helpfile);
                helplines = 0;
                while ((read.ReadLine()) != null) //Gets Help File line count
                {
                    helplines += 1;
                }
                read.Close();
                help = new LfsButton[helplines];
                helpReader = System.IO.File.OpenText(helpfile);
                for (int i = 0; i < helplines; i++) //Reads Help File and puts it in the array
                { //Similar to the race comment buttons this writes each line to the racers screen
                    help[i] = new LfsButton(btn);
                    help[i].Width = 160;
                    help[i].Left = 20;
                    help[i].Top = (byte)(10 + (i * 5));
                    help[i].Height = 5;
                    help[i].TextAlignment = ButtonTextAlignment.Left;
                    help[i].Color = ButtonColor.LightGray;
                    help[i].TextColor = ButtonTextColor.White;
                    string helpline = "";
                    // If the file has fewer lines on the second pass than the first counted, the
                    // extra buttons keep no text.
                    if ((helpline = helpReader.ReadLine()) != null)
                    {
                        // A line starting with "[H]" is shown in yellow with the marker removed,
                        // so "[H]Rules" is shown as "Rules".
                        if (helpline.StartsWith("[H]"))
                        {
                            help[i].TextColor = ButtonTextColor.Yellow;
                            helpline = helpline.Substring(3);
                        }
                        help[i].Text = helpline;
                    }
                    btn += 1;
                }
                helpReader.Close();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                System.Console.WriteLine(ex.Source);
                System.Console.ReadLine();
                System.Environment.Exit(0);
            }

            OK.Text = "OK";
            OK.Left = 20;
            OK.TextAlignment = ButtonTextAlignment.Center;
            OK.Height = 10;
            OK.Color = ButtonColor.DarkGray;
            OK.TextColor = ButtonTextColor.Green;
            OK.Width = 20;
            // Places OK just below the last help line. With 3 help lines it sits at 10 + 3*5 = 25.
            OK.Top = (byte)(10 + ((help.Length) * 5));
            OK.Clickable = true;

            // Status button visible to racers. Its text and color are changed by buttons 53 and 54
            // and then shown again.
            PitLane.Text = pitOpenButton;
            PitLane.Left = ButtonL;
            PitLane.Top = ButtonT;
            PitLane.Width = ButtonW;
            PitLane.Height = ButtonH;
            PitLane.TextAlignment = ButtonTextAlignment.Center;
            PitLane.Color = ButtonColor.LightGray;
            PitLane.TextColor = ButtonTextColor.Green;
            

            // Convert.ToByte throws if ButtonL + ButtonW is more than 255.
            TrackCond.Text = trackGreenButton;
            TrackCond.Left = Convert.ToByte(ButtonL + ButtonW);
            TrackCond.Top = ButtonT;
            TrackCond.Width = ButtonW;
            TrackCond.Height = ButtonH;
            TrackCond.TextAlignment = ButtonTextAlignment.Center;
            TrackCond.Color = ButtonColor.LightGray;
            TrackCond.TextColor = ButtonTextColor.Green;

            //Race Comment Buttons
            openPit.Text = "Open Pitlane";
            openPit.Left = 80;
            openPit.Top = 30;
            openPit.Width = 20;
            openPit.Height = 10;
            openPit.TextAlignment = ButtonTextAlignment.Center;
            openPit.Color = ButtonColor.LightGray;
            openPit.TextColor = ButtonTextColor.Green;
            openPit.Clickable = true;

            closedPit.Text = "Close Pitlane";
            closedPit.Left = 100;
            closedPit.Top = 30;
            closedPit.Width = 20;
            closedPit.Height = 10;
            closedPit.TextAlignment = ButtonTextAlignment.Center;
            closedPit.Color = ButtonColor.LightGray;
            closedPit.TextColor = ButtonTextColor.Red;
            closedPit.Clickable = true;

            greenTrack.Text = "GREEN";
            greenTrack.Left = 80;
            greenTrack.Top = 20;
            greenTrack.Width = 20;
            greenTrack.Height = 10;
            greenTrack.TextAlignment = ButtonTextAlignment.Center;
            greenTrack.Color = ButtonColor.LightGray;
            greenTrack.TextColor = ButtonTextColor.Green;
            greenTrack.Clickable = true;

            yellowTrack.Text = "YELLOW";
            yellowTrack.Left = 100;
            yellowTrack.Top = 20;
            yellowTrack.Width = 20;
            yellowTrack.Height = 10;
            yellowTrack.TextAlignment = ButtonTextAlignment.Center;
            yellowTrack.Color = ButtonColor.LightGray;
            yellowTrack.TextColor = ButtonTextColor.Yellow;
            yellowTrack.Clickable = true;

            redTrack.Text = "RED";
            redTrack.Left = 140;
            redTrack.Top = 20;
            redTrack.Width = 20;
            redTrack.Height = 10;
            redTrack.TextAlignment = ButtonTextAlignment.Center;
            redTrack.Color = ButtonColor.LightGray;
            redTrack.TextColor = ButtonTextColor.Red;
            redTrack.Clickable = true;

            restartTrack.Text = "SC Restart";
            restartTrack.Left = 120;
            restartTrack.Top = 20;
            restartTrack.Width = 20;
            restartTrack.Height = 10;
            restartTrack.TextAlignment = ButtonTextAlignment.Center;
            restartTrack.Color = ButtonColor.LightGray;
            restartTrack.TextColor = ButtonTextColor.White;
            restartTrack.Clickable = true;

            // The selected penalty is shown with white text and the rest with black. noPenalty
            // starts white because penalty starts at 0.
            noPenalty.Text = "No Penalty";
            noPenalty.Left = 80;
            noPenalty.Top = 40;
            noPenalty.Width = 20;
            noPenalty.Height = 10;
            noPenalty.TextAlignment = ButtonTextAlignment.Center;
            noPenalty.Color = ButtonColor.LightGray;
            noPenalty.TextColor = ButtonTextColor.White;
            noPenalty.Clickable = true;

            dtPenalty.Text = "Drive Through";
            dtPenalty.Left = 100;
            dtPenalty.Top = 40;
            dtPenalty.Width = 20;
            dtPenalty.Height = 10;
            dtPenalty.TextAlignment = ButtonTextAlignment.Center;
            dtPenalty.Color = ButtonColor.LightGray;
            dtPenalty.TextColor = ButtonTextColor.Black;
            dtPenalty.Clickable = true;

            sgPenalty.Text = "Stop & Go";
            sgPenalty.Left = 120;
            sgPenalty.Top = 40;
            sgPenalty.Width = 20;
            sgPenalty.Height = 10;
            sgPenalty.TextAlignment = ButtonTextAlignment.Center;
            sgPenalty.Color = ButtonColor.LightGray;
            sgPenalty.TextColor = ButtonTextColor.Black;
            sgPenalty.Clickable = true;

            thirtyPenalty.Text = "30 sec";
            thirtyPenalty.Left = 80;
            thirtyPenalty.Top = 50;
            thirtyPenalty.Width = 20;
            thirtyPenalty.Height = 10;
            thirtyPenalty.TextAlignment = ButtonTextAlignment.Center;
            thirtyPenalty.Color = ButtonColor.LightGray;
            thirtyPenalty.TextColor = ButtonTextColor.Black;
            thirtyPenalty.Clickable = true;

            fortyfivePenalty.Text = "45 s";
            fortyfivePenalty.Left = 100;
            fortyfivePenalty.Top = 50;
            fortyfivePenalty.Width = 20;
            fortyfivePenalty.Height = 10;
            fortyfivePenalty.TextAlignment = ButtonTextAlignment.Center;
            fortyfivePenalty.Color = ButtonColor.LightGray;
            fortyfivePenalty.TextColor = ButtonTextColor.Black;
            fortyfivePenalty.Clickable = true;

            closeMenu.Text = "Close";
            closeMenu.Left = 50;
            closeMenu.Top = 60;
            closeMenu.Width = 30;
            closeMenu.Height = 10;
            closeMenu.TextAlignment = ButtonTextAlignment.Center;
            closeMenu.Color = ButtonColor.LightGray;
            closeMenu.TextColor = ButtonTextColor.Black;
            closeMenu.Clickable = true;

            header.Text = "Race Director System";
            header.Left = 50;
            header.Top = 10;
            header.Width = 100;
            header.Height = 10;
            header.TextAlignment = ButtonTextAlignment.Center;
            header.Color = ButtonColor.LightGray;
            header.TextColor = ButtonTextColor.Yellow;

            trackHeader.Text = "Track Condition:";
            trackHeader.Left = 50;
            trackHeader.Top = 20;
            trackHeader.Width = 30;
            trackHeader.Height = 10;
            trackHeader.TextAlignment = ButtonTextAlignment.Center;
            trackHeader.Color = ButtonColor.LightGray;
            trackHeader.TextColor = ButtonTextColor.Yellow;

            pitHeader.Text = "Pit Lane Condition:";
            pitHeader.Left = 50;
            pitHeader.Top = 30;
            pitHeader.Width = 30;
            pitHeader.Height = 10;
            pitHeader.TextAlignment = ButtonTextAlignment.Center;
            pitHeader.Color = ButtonColor.LightGray;
            pitHeader.TextColor = ButtonTextColor.Yellow;

            penaltyHeader.Text = "Pit Closed Penalty:";
            penaltyHeader.Left = 50;
            penaltyHeader.Top = 45;
            penaltyHeader.Width = 30;
            penaltyHeader.Height = 10;
            penaltyHeader.TextAlignment = ButtonTextAlignment.Center;
            penaltyHeader.Color = ButtonColor.LightGray;
            penaltyHeader.TextColor = ButtonTextColor.Yellow;

            // The admin panel's four buttons (ids 69 to 72) sit at left 60 to 100 and top 40 to
            // 60. Close button 63 does not remove them.
            adminHeader.Text = "Admin Control Panel";
            adminHeader.Left = 60;
            adminHeader.Top = 40;
            adminHeader.Width = 80;
            adminHeader.Height = 10;
            adminHeader.TextAlignment = ButtonTextAlignment.Center;
            adminHeader.Color = ButtonColor.LightGray;
            adminHeader.TextColor = ButtonTextColor.Yellow;

            adminHardcore.Text = "Hardcore Mode";
            adminHardcore.Left = 60;
            adminHardcore.Top = 50;
            adminHardcore.Width = 20;
            adminHardcore.Height = 10;
            adminHardcore.TextAlignment = ButtonTextAlignment.Center;
            adminHardcore.Color = ButtonColor.LightGray;
            // Green text means hardcore mode is on and red means it is off. Button 70 flips both
            // the color and configHardcoreQual.
            if (configHardcoreQual)
                adminHardcore.TextColor = ButtonTextColor.Green;
            else
                adminHardcore.TextColor = ButtonTextColor.Red;
            adminHardcore.Clickable = true;

            adminYellowFlag.Text = "Yellow Flags";
            adminYellowFlag.Left = 80;
            adminYellowFlag.Top = 50;
            adminYellowFlag.Width = 20;
            adminYellowFlag.Height = 10;
            adminYellowFlag.TextAlignment = ButtonTextAlignment.Center;
            adminYellowFlag.Color = ButtonColor.LightGray;
            // Same green and red scheme as the hardcore button, for the yellow flag warning toggle
            // (button 71).
            if (configYellowFlagWarn)
                adminYellowFlag.TextColor = ButtonTextColor.Green;
            else
                adminYellowFlag.TextColor = ButtonTextColor.Red;
            adminYellowFlag.Clickable = true;

            adminClose.Text = "Close";
            adminClose.Left = 60;
            adminClose.Top = 60;
            adminClose.Width = 20;
            adminClose.Height = 10;
            adminClose.TextAlignment = ButtonTextAlignment.Center;
            adminClose.Color = ButtonColor.LightGray;
            adminClose.TextColor = ButtonTextColor.Black;
            adminClose.Clickable = true;


            //INSIM Program Configutration
            handler.Configuration.LFSHost = ip;
            handler.Configuration.LFSHostPort = port;
            handler.Configuration.AdminPass = adminPass;
            handler.Configuration.UseTCP = useTCP;
            handler.Configuration.ProgramName = "Race Control System";
            handler.Configuration.UseSplitMessages = true;
            handler.Configuration.Prefix = prefix;
            handler.Configuration.MultiCarTracking = false;
            handler.Configuration.TrackingInterval = 1000;
            handler.Configuration.ReconnectRetry = 10;
            handler.Configuration.AutoReconnect = true;
            
            //Event Handlers
            handler.RaceTrackConnection += new RaceTrackNewConnectionHandler(handler_RaceTrackConnection);
            handler.RaceTrackConnectionLeave += new RaceTrackConnectionLeaveHandler(handler_RaceTrackConnectionLeave);
            handler.LFSMessage += new MessageEventHandler(handler_LFSMessage);
            handler.RaceTrackPlayerRename += new RaceTrackPlayerRenameHandler(handler_RaceTrackPlayerRename);
            handler.RaceTrackPlayerPitlane += new RaceTrackPlayerPitlaneHandler(handler_RaceTrackPlayerPitlane);
            handler.RaceTrackPlayer += new RaceTrackPlayerHandler(handler_RaceTrackPlayer);
            handler.RaceTrackPlayerLeave += new RaceTrackPlayerLeaveHandler(handler_RaceTrackPlayerLeave);
            handler.ButtonClick += new ButtonClickHandler(handler_ButtonClick);
            handler.RaceTrackPlayerLap += new RaceTrackPlayerLapHandler(handler_RaceTrackPlayerLap);
            handler.RaceTrackPlayerFlag += new RaceTrackPlayerFlagHandler(handler_RaceTrackPlayerFlag);
            handler.RaceTrackPlayerSplitTime += new RaceTrackPlayerSplitTimeHandler(handler_RaceTrackPlayerSplitTime);
            handler.RaceTrackReorder += new RaceTrackReorderHandler(handler_RaceTrackReorder);
            handler.RaceTrackPlayerPits += new RaceTrackPlayerPitsHandler(handler_RaceTrackPlayerPits);
        }

        /// <summary>
        /// Fires when a player pits. The racer is marked as not racing and its idle and lap
        /// counters are reset. In hardcore mode the player is also sent to spectate by username.
        /// </summary>
        private void handler_RaceTrackPlayerPits(InSimHandler sender, RaceTrackPlayerPits e)
        {
            // getConnectionid returns 0 when no racer has this player id. Connection 0 is never
            // stored, so an unknown player fails this check and the event is ignored.
            if (racerDatabase.ContainsKey(getConnectionid(e.PlayerId)))
            {
                lfsracer racer = (lfsracer)racerDatabase[getConnectionid(e.PlayerId)];
                racer.isracing = false;
                racer.Idle = 0;
                racer.lapnumber = 0;
                if (configHardcoreQual)
                {
                    handler.SendMessage("/spec " + racer.username);
                }

            }
        }

        /// <summary>
        /// Empties the hardcore table on every reorder, even when hardcore mode is off. Admins are
        /// told only when the mode is on.
        /// </summary>
        private void handler_RaceTrackReorder(InSimHandler sender, RaceTrackReorder e)
        {
            hardcorequalDB.Clear();
            if (configHardcoreQual)
                AdminCall("Hardcore database cleared");
        }

        /// <summary>
        /// Tracks which sector a car has just entered, so yellow flag reports can name it. Indexing
        /// a Hashtable with a missing key gives null, which the check below turns into an early
        /// return.
        /// </summary>
        private void handler_RaceTrackPlayerSplitTime(InSimHandler sender, RaceTrackPlayerSplitTime e)
        {
            lfsracer racer = (lfsracer)racerDatabase[getConnectionid(e.PlayerId)];
            if (racer == null)
                return;
            // Split n means the car has entered sector n+1, so split 1 sets Two. Splits 3 and 4
            // both set Four, and other split numbers leave Sector unchanged.
            switch (e.Split)
            {
                case 1: racer.Sector = lfsracer.SectorNum.Two;
                    break;
                case 2: racer.Sector = lfsracer.SectorNum.Three;
                    break;
                case 3: racer.Sector = lfsracer.SectorNum.Four;
                    break;
                case 4: racer.Sector = lfsracer.SectorNum.Four;
                    break;
            }
             
        }

        /// <summary>
        /// Reports a racer causing a yellow flag to all admins. This happens only when the flag is
        /// active, configYellowFlagWarn is on, and the track is green. Under yellow, red or restart
        /// no report is sent.
        /// </summary>
        private void handler_RaceTrackPlayerFlag(InSimHandler sender, RaceTrackPlayerFlag e)
        {
            lfsracer racer = (lfsracer)racerDatabase[getConnectionid(e.PlayerId)];
            if (racer == null)
                return;
            switch (e.Flag)
            {
                case RaceFlag.BlueFlag:
                    break;
                case RaceFlag.YellowFlag:
                    if (e.Active && configYellowFlagWarn)
                        if (trackCond == 'g')
                            switch (racer.Sector)
                            {
                                case lfsracer.SectorNum.One:
                                    AdminCall(racer.playername + TextColor.Yellow + " is causing a yellow flag in sector 1");
                                    break;
                                case lfsracer.SectorNum.Two:
                                    AdminCall(racer.playername + TextColor.Yellow + " is causing a yellow flag in sector 2");
                                    break;
                                case lfsracer.SectorNum.Three:
                                    AdminCall(racer.playername + TextColor.Yellow + " is causing a yellow flag in sector 3");
                                    break;
                                case lfsracer.SectorNum.Four:
                                    AdminCall(racer.playername + TextColor.Yellow + " is causing a yellow flag in sector 4");
                                    break;
                                default:
                                    break;
                            }
                    break;
                default: break;
            }
        }

        private void handler_LFSState(InSimHandler sender, State e)
        {

        }

        /// <summary>
        /// Crossing the line starts a new lap, so the racer is back in sector One until its next
        /// split.
        /// </summary>
        private void handler_RaceTrackPlayerLap(InSimHandler sender, RaceTrackPlayerLap e)
        {
            lfsracer racer = (lfsracer)racerDatabase[getConnectionid(e.PlayerId)];
            if (racer == null)
                return;
            racer.Sector = lfsracer.SectorNum.One;
        }

        /// <summary>
        /// Fires when a player leaves the track but stays connected. In hardcore mode the racer's
        /// connection is recorded so a later rejoin can be blocked, and the racer is told the
        /// rules.
        /// </summary>
        private void handler_RaceTrackPlayerLeave(InSimHandler sender, RaceTrackPlayerLeave e)
        {
            if (racerDatabase.ContainsKey(getConnectionid(e.PlayerId)))
            {
                lfsracer racer = (lfsracer)racerDatabase[getConnectionid(e.PlayerId)];
                racer.isracing = false;
                if (configHardcoreQual)
                {
                    // Hashtable.Add throws on a duplicate key. The empty catch keeps the first
                    // entry and still lets the messages below be sent.
                    try
                    {
                        hardcorequalDB.Add(racer.connectionid, racer.username);
                    }
                    catch
                    {
                    }
                    handler.SendMessageToConnection("Hardcore Qualifying Mode has been enabled.", racer.connectionid);
                    handler.SendMessageToConnection("Shift+P, Shift+S are not allowed.", racer.connectionid);
                }
            }
        }

        /// <summary>
        /// Fires when a player joins the track. Storing e.PlayerId here is what lets
        /// getConnectionid resolve later events that carry only a player id.
        /// </summary>
        private void handler_RaceTrackPlayer(InSimHandler sender, RaceTrackPlayer e)
        {
            if (racerDatabase.ContainsKey(e.ConnectionId))
            {
                lfsracer racer = (lfsracer)racerDatabase[e.ConnectionId];
                racer.playerid = e.PlayerId;
                racer.isracing = true;
                racer.Sector = lfsracer.SectorNum.One;
                if (configHardcoreQual)
                {
                    // Looks for this racer's username among recorded hardcore leavers. On the
                    // first match the racer is sent to spectate, told why, and reported to admins,
                    // and the loop stops.
                    foreach (DictionaryEntry entry in hardcorequalDB)
                        if (entry.Value == (object)racer.username)
                        {
                            handler.SendMessage("/spec " + racer.username);
                            handler.SendMessageToConnection("Hardcore Qualifying/Race Mode has been enabled.", racer.connectionid);
                            handler.SendMessageToConnection("You may not rejoin the qualifying/race session.", racer.connectionid);
                            AdminCall(racer.playername + TextColor.White + " tried to rejoin after pitting");
                            AdminCall(TextColor.White + "during hardcore mode.");
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Handles every clickable button by id. PitLane and TrackCond are shared objects, so a
        /// text or color change here also applies to later shows, including the ones for new
        /// connections in handler_RaceTrackConnection.
        /// </summary>
        private void handler_ButtonClick(InSimHandler sender, ButtonClick e)
        {
            switch (e.ButtonId)
            {
                // Removes the help buttons (ids counting up from 0) and the OK button, only for
                // the connection that clicked.
                case 50: // Help 
                    for (int i = 0; i <= helplines; i++)
                        handler.DeleteButton((byte)i, e.ConnectionId);

                    handler.DeleteButton(OK, e.ConnectionId);
                    break;

                case 53:
                    // While the track is green and hideButton is set, the status buttons are
                    // hidden, so the click is ignored and pitLane keeps its value.
                    if(trackCond == 'g' && hideButton)
                    {
                        break;
                    }
                    pitLane = 'o';
                    PitLane.TextColor = ButtonTextColor.Green;
                    PitLane.Text = pitOpenButton;
                    // SendRCM sleeps for about rcmClear seconds before clearing, so it runs on its
                    // own thread to keep this handler from blocking. The /msg line below also
                    // posts the same text to chat.
                    new Thread(() => {SendRCM(TextColor.Green + pitOpenText); }) { Name = "PitLane Open" }.Start();
                    handler.SendMessage("/msg " + TextColor.Green + pitOpenText); 
					handler.ShowButton(PitLane, false);
                    break;
                
                case 54:
                    if(trackCond == 'g' && hideButton)
                    {
                        break;
                    }
                    pitLane = 'c';
                    PitLane.TextColor = ButtonTextColor.Red;
                    PitLane.Text = pitClosedButton;
                    new Thread(() => { SendRCM(TextColor.Red + pitClosedText); }) { Name = "PitLane Closed" }.Start(); 
                    handler.SendMessage("/msg " + TextColor.Red + pitClosedText); 
					handler.ShowButton(PitLane, false);
                    break;


                // Going green hides both status buttons when hideButton is set. Otherwise the
                // updated TrackCond is shown again together with PitLane.
                case 55:
                    trackCond = 'g';
                    TrackCond.TextColor = ButtonTextColor.Green;
                    TrackCond.Text = trackGreenButton;
                    new Thread(() => { SendRCM(TextColor.Green + greenTrackText); }) { Name = "green flag" }.Start(); 
					handler.SendMessage("/msg " + TextColor.Green + greenTrackText);
                    if (hideButton)
                    {
                        handler.DeleteButton(TrackCond, false);
                        handler.DeleteButton(PitLane, false);
                    }
                    else
                    {
                        handler.ShowButton(TrackCond, false);
                        handler.ShowButton(PitLane, false);
                    }
                    break;


                // Yellow, red and restart always show both status buttons, which also brings them
                // back after a green with hideButton removed them.
                case 56:
                    trackCond = 'y';
                    TrackCond.TextColor = ButtonTextColor.Yellow;
                    TrackCond.Text = trackYellowButton;
                    new Thread(() => { SendRCM(TextColor.Yellow + yellowTrackText); }) { Name = "yellow flag" }.Start(); 
					handler.SendMessage("/msg " + TextColor.Yellow + yellowTrackText); 
					handler.ShowButton(TrackCond, false);
                    handler.ShowButton(PitLane, false);
                    break;

                case 57:
                    trackCond = 'r';
                    TrackCond.TextColor = ButtonTextColor.Red;
                    TrackCond.Text = trackRedButton;
                    new Thread(() => { SendRCM(TextColor.Red + redTrackText); }) { Name = "red flag" }.Start();
                    handler.SendMessage("/msg " + TextColor.Red + redTrackText); 
					handler.ShowButton(TrackCond, false);
                    handler.ShowButton(PitLane, false);
                    break;


                // Cases 58 to 62 set the penalty code read by handler_RaceTrackPlayerPitlane. They
                // color the chosen button white and the others black, then show all five again to
                // the clicking connection only.
                case 58:
                    penalty = 0;
                    noPenalty.TextColor = ButtonTextColor.White;
                    dtPenalty.TextColor = ButtonTextColor.Black;
                    sgPenalty.TextColor = ButtonTextColor.Black;
                    thirtyPenalty.TextColor = ButtonTextColor.Black;
                    fortyfivePenalty.TextColor = ButtonTextColor.Black;
					handler.ShowButton(noPenalty, e.ConnectionId);
					handler.ShowButton(dtPenalty, e.ConnectionId);
                    handler.ShowButton(sgPenalty, e.ConnectionId);
                    handler.ShowButton(thirtyPenalty, e.ConnectionId);
                    handler.ShowButton(fortyfivePenalty, e.ConnectionId);
                    break;

                case 59:
                    penalty = 1;
                    noPenalty.TextColor = ButtonTextColor.Black;
                    dtPenalty.TextColor = ButtonTextColor.White;
                    sgPenalty.TextColor = ButtonTextColor.Black;
                    thirtyPenalty.TextColor = ButtonTextColor.Black;
                    fortyfivePenalty.TextColor = ButtonTextColor.Black;
                    handler.ShowButton(noPenalty, e.ConnectionId);
                    handler.ShowButton(dtPenalty, e.ConnectionId);
                    handler.ShowButton(sgPenalty, e.ConnectionId);
                    handler.ShowButton(thirtyPenalty, e.ConnectionId);
                    handler.ShowButton(fortyfivePenalty, e.ConnectionId);
                    break;
                case 60:
                    penalty = 2;
                    noPenalty.TextColor = ButtonTextColor.Black;
                    dtPenalty.TextColor = ButtonTextColor.Black;
                    sgPenalty.TextColor = ButtonTextColor.White;
                    thirtyPenalty.TextColor = ButtonTextColor.Black;
                    fortyfivePenalty.TextColor = ButtonTextColor.Black;
                    handler.ShowButton(noPenalty, e.ConnectionId);
                    handler.ShowButton(dtPenalty, e.ConnectionId);
                    handler.ShowButton(sgPenalty, e.ConnectionId);
                    handler.ShowButton(thirtyPenalty, e.ConnectionId);
                    handler.ShowButton(fortyfivePenalty, e.ConnectionId);
                    break;
                case 61:
                    penalty = 30;
                    noPenalty.TextColor = ButtonTextColor.Black;
                    dtPenalty.TextColor = ButtonTextColor.Black;
                    sgPenalty.TextColor = ButtonTextColor.Black;
                    thirtyPenalty.TextColor = ButtonTextColor.White;
                    fortyfivePenalty.TextColor = ButtonTextColor.Black;
                    handler.ShowButton(noPenalty, e.ConnectionId);
                    handler.ShowButton(dtPenalty, e.ConnectionId);
                    handler.ShowButton(sgPenalty, e.ConnectionId);
                    handler.ShowButton(thirtyPenalty, e.ConnectionId);
                    handler.ShowButton(fortyfivePenalty, e.ConnectionId);
                    break;
                case 62:
                    penalty = 45;
                    noPenalty.TextColor = ButtonTextColor.Black;
                    dtPenalty.TextColor = ButtonTextColor.Black;
                    sgPenalty.TextColor = ButtonTextColor.Black;
                    thirtyPenalty.TextColor = ButtonTextColor.Black;
                    fortyfivePenalty.TextColor = ButtonTextColor.White;
                    handler.ShowButton(noPenalty, e.ConnectionId);
                    handler.ShowButton(dtPenalty, e.ConnectionId);
                    handler.ShowButton(sgPenalty, e.ConnectionId);
                    handler.ShowButton(thirtyPenalty, e.ConnectionId);
                    handler.ShowButton(fortyfivePenalty, e.ConnectionId);
                    break;

                // Removes ids 53 through 68, which covers the pit, track and penalty buttons, the
                // panel headers and the restart button. The admin panel (69 to 72) stays open.
                case 63: //close race control panel
                    for (int i = 53; i <= 68; i++)
                        handler.DeleteButton((byte)i, e.ConnectionId);
                    break;

                // Sets trackCond to 's', which counts as not green, so the status buttons stay
                // visible even with hideButton.
                case 68: //sc restart button                
                    trackCond = 's';
                    TrackCond.TextColor = ButtonTextColor.White;
                    TrackCond.Text = trackRestartButton;
                    new Thread(() => { SendRCM(TextColor.White + restartTrackText); }) { Name = "Restart" }.Start();
					handler.SendMessage("/msg " + TextColor.White + restartTrackText); 
					handler.ShowButton(TrackCond, false);
                    handler.ShowButton(PitLane, false);
                    break;

                // Turning hardcore mode off also empties the recorded leavers and tells admins.
                // Turning it on starts with whatever the table already holds.
                case 70: 
                    if (configHardcoreQual)
                    {
                        configHardcoreQual = false;
                        adminHardcore.TextColor = ButtonTextColor.Red;
                        handler.ShowButton(adminHardcore, e.ConnectionId);
                        hardcorequalDB.Clear();
                        AdminCall("Hardcore database cleared");
                    }
                    else
                    {
                        configHardcoreQual = true;
                        adminHardcore.TextColor = ButtonTextColor.Green;
                        handler.ShowButton(adminHardcore, e.ConnectionId);
                    }
                    break;
                case 71:
                    
                    if (configYellowFlagWarn)
                    {
                        configYellowFlagWarn = false;
                        adminYellowFlag.TextColor = ButtonTextColor.Red;
                        handler.ShowButton(adminYellowFlag, e.ConnectionId);
                    }
                    else
                    {
                        configYellowFlagWarn = true;
                        adminYellowFlag.TextColor = ButtonTextColor.Green;
                        handler.ShowButton(adminYellowFlag, e.ConnectionId);
                    }
                    break;
                // Removes the four admin panel buttons for the clicking connection only.
                case 72:
                    handler.DeleteButton(adminHeader, e.ConnectionId);
                    handler.DeleteButton(adminHardcore, e.ConnectionId);
                    handler.DeleteButton(adminYellowFlag, e.ConnectionId);
                    handler.DeleteButton(adminClose, e.ConnectionId);
                    break;


                default: break;
            }
        }

        /// <summary>
        /// Applies the selected penalty when a racer starts leaving the pit lane while it is
        /// closed. Only ExitBegin events count, and only for racers marked as racing.
        /// </summary>
        private void handler_RaceTrackPlayerPitlane(InSimHandler sender, RaceTrackPlayerPitlane e)
        {
            if (racerDatabase.ContainsKey(getConnectionid(e.PlayerId)))
            {
                lfsracer racer = (lfsracer)racerDatabase[getConnectionid(e.PlayerId)];
                if (e.EventType == Pitlane.ExitBegin && pitLane == 'c' && racer.isracing == true)
                {
                    // penalty 0 matches none of these branches, so no command or message is sent.
                    // Each other value sends its penalty command by username, then the configured
                    // penalty text.
                    if (penalty == 1)
                        {
                        handler.SendMessage("/p_dt " + racer.username);
                        handler.SendMessageToConnection(TextColor.Yellow + penaltyMessage, racer.connectionid);
                        }
                    if (penalty == 2)
                        {
                        handler.SendMessage("/p_sg " + racer.username);
                        handler.SendMessageToConnection(TextColor.Yellow + penaltyMessage, racer.connectionid);
                        }
                    if (penalty == 30)
                        {
                            handler.SendMessage("/p_30 " + racer.username);
                        handler.SendMessageToConnection(TextColor.Yellow + penaltyMessage, racer.connectionid);
                        }
                    if (penalty == 45)
                        {
                        handler.SendMessage("/p_45 " + racer.username);
                        handler.SendMessageToConnection(TextColor.Yellow + penaltyMessage, racer.connectionid);
                        }
                }
            }
        }

        /// <summary>
        /// Keeps the display name current, since admin alerts and yellow flag reports use
        /// playername.
        /// </summary>
        private void handler_RaceTrackPlayerRename(InSimHandler sender, RaceTrackPlayerRename e)
        {
            if (racerDatabase.ContainsKey(e.ConnectionId))
            {
                lfsracer racer = (lfsracer)racerDatabase[e.ConnectionId];
                racer.playername = e.PlayerName;
            }
        }

        /// <summary>
        /// Reacts to text typed by a known connection, using only messages of type PCConsole. Each
        /// keyword is checked on its own, so one message can trigger several actions.
        /// </summary>
        private void handler_LFSMessage(InSimHandler sender, Message e)
        {
            if (racerDatabase.ContainsKey(e.ConnectionId))
            {
                lfsracer racer = (lfsracer)racerDatabase[e.ConnectionId];
                if (e.UserType == UserType.PCConsole)
                {
                    // This is a substring test on lowercased text, so any message with the letters
                    // "sc" anywhere in it, such as "scan", alerts every admin.
                    if (e.MessageText.ToLower().Contains("sc"))
                    {
                        handler.SendMessageToConnection("Alert sent to the admins", racer.connectionid);
                        foreach (DictionaryEntry entry in racerDatabase)
                        {
                            lfsracer admin = (lfsracer)entry.Value;
                            if (admin.isadmin == true)
                            {
                                handler.SendMessageToConnection(racer.playername + " is alerting the admins", admin.connectionid);
                            }
                        }
                    }

                    // Shows OK and every help line to the sender only. The help buttons are
                    // removed again by clicking OK (case 50).
                    if (e.MessageText.ToLower().Contains("help"))
                    {
                        handler.ShowButton(OK, e.ConnectionId);
                        for (int i = 0; i < helplines; i++)
                            handler.ShowButton(help[i], e.ConnectionId);
                    }
                    // Only admins get the admin panel. A non-admin typing "admin" gets nothing.
                    if (e.MessageText.ToLower().Contains("admin") && racer.isadmin) //admin list
                    {
						handler.ShowButton(adminHeader, e.ConnectionId);
						handler.ShowButton(adminHardcore, e.ConnectionId);
						handler.ShowButton(adminYellowFlag, e.ConnectionId);
                        handler.ShowButton(adminClose, e.ConnectionId);
                    }
                    // The text is lowercased before this test, so an adminCommand with uppercase
                    // letters never matches.
                    if (e.MessageText.ToLower().Contains(adminCommand) && racer.isadmin)
                    {
						handler.ShowButton(closeMenu, e.ConnectionId);
						handler.ShowButton(openPit, e.ConnectionId);
						handler.ShowButton(closedPit, e.ConnectionId);
						handler.ShowButton(greenTrack, e.ConnectionId);
						handler.ShowButton(yellowTrack, e.ConnectionId);
						handler.ShowButton(redTrack, e.ConnectionId);
						handler.ShowButton(restartTrack, e.ConnectionId);
						handler.ShowButton(noPenalty, e.ConnectionId);
						handler.ShowButton(dtPenalty, e.ConnectionId);
						handler.ShowButton(sgPenalty, e.ConnectionId);
                        handler.ShowButton(thirtyPenalty, e.ConnectionId);
                        handler.ShowButton(fortyfivePenalty, e.ConnectionId);
                        handler.ShowButton(trackHeader, e.ConnectionId);
                        handler.ShowButton(header, e.ConnectionId);
                        handler.ShowButton(pitHeader, e.ConnectionId);
                        handler.ShowButton(penaltyHeader, e.ConnectionId);
                    }
                }
            }
        }

        /// <summary>
        /// Adds each new connection to racerDatabase once. It also shows the current status buttons
        /// unless they are hidden because the track is green and hideButton is set.
        /// </summary>
        private void handler_RaceTrackConnection(InSimHandler sender, RaceTrackConnection e)
        {
            // Connection 0 is the host and is never stored. getConnectionid relies on this by
            // using 0 to mean not found.
            if (e.ConnectionId == 0)
            {
                // Server doesn' count
            }
            else
            {
                if (!racerDatabase.ContainsKey(e.ConnectionId))
                {
                    lfsracer racer = new lfsracer(e.UserName, e.ConnectionId);
                    racer.playername = e.PlayerName;
                    racer.isadmin = e.IsAdmin;
                    racer.isremote = e.IsRemote;
                    racerDatabase.Add(e.ConnectionId, racer);
					if (trackCond != 'g' || !hideButton)
					{
						handler.ShowButton(PitLane, e.ConnectionId);
						handler.ShowButton(TrackCond, e.ConnectionId);
					}
                }

            }
        }

        /// <summary>
        /// Removes the connection from both tables. Hashtable.Remove does nothing when the key is
        /// absent, so the hardcore table can be cleaned without checking first.
        /// </summary>
        private void handler_RaceTrackConnectionLeave(InSimHandler sender, RaceTrackConnectionLeave e)
        {
            if (racerDatabase.ContainsKey(e.ConnectionId))
            {
                racerDatabase.Remove(e.ConnectionId);
                hardcorequalDB.Remove(e.ConnectionId);

            }
        }

        /// <summary>
        /// Turns a player id into a connection id by scanning every racer in racerDatabase. It
        /// returns 0 when no racer matches or when the scan throws, and callers treat 0 as not
        /// found.
        /// </summary>
        public byte getConnectionid(byte playerid)
        {
            try
            {
                foreach (DictionaryEntry entry in racerDatabase)
                {
                    lfsracer racer = (lfsracer)entry.Value;
                    if (racer.playerid == playerid)
                        return racer.connectionid;
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 0;
            }
            
        }

        /// <summary>
        /// Puts the assembly title, file version and company on the console, connects, then asks
        /// for connection and player info. The handlers answering those requests fill racerDatabase
        /// with everyone already on the server.
        /// </summary>
        public void Start()
        {
            try
            {
                // Any of the three attributes that are missing leave their field null, and the
                // console then shows an empty value in its place.
                Assembly asm = Assembly.Load(Assembly.GetExecutingAssembly().FullName);
                object[] attributes = asm.GetCustomAttributes(true);
                for (int i = 0; i < attributes.Length; ++i)
                {
                    if (attributes[i] is AssemblyTitleAttribute)
                    {
                        fgTitle = (attributes[i] as AssemblyTitleAttribute).Title;
                    }
                    if (attributes[i] is AssemblyFileVersionAttribute)
                    {
                        fgVersion = (attributes[i] as AssemblyFileVersionAttribute).Version;
                    }
                    if (attributes[i] is AssemblyCompanyAttribute)
                    {
                        fgCompany = (attributes[i] as AssemblyCompanyAttribute).Company;
                    }
                }

                System.Console.Title = (fgTitle + " " + fgVersion);
                System.Console.WriteLine(fgTitle);
                System.Console.WriteLine("Version: " + fgVersion);
                System.Console.WriteLine(fgCompany);

                System.Console.WriteLine("Connecting");
                // The argument 10 is passed straight to the library's Initialize. Only after this
                // call can the info requests below be sent.
                handler.Initialize(10);
                System.Console.WriteLine("Connected");
                handler.RequestConnectionInfo();
                handler.RequestPlayerInfo(); //grabbing info about connections
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                System.Console.WriteLine(ex.Data);
                System.Console.ReadLine();
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// Blocks the main thread, polling every millisecond, while the handler's state is
        /// Initialized. It returns as soon as the state changes, and Main then ends.
        /// </summary>
        public void Threading()
        {
            {
                while (handler.State == InSimHandler.HandlerState.Initialized)
                {
                    Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// Shows a race control message to everyone, waits, then clears all such messages. It is
        /// always started on its own thread from handler_ButtonClick.
        /// </summary>
        public void SendRCM(string rcm)
        {
            handler.SendMessage("/rcm " + rcm);
            handler.SendMessage("/rcm_all");
            int rcmcounter = rcmClear;
            // With rcmClear 5 the loop sleeps at counter values 5, 4, 3 and 2, so the message is
            // cleared after about 4 seconds. With 1 or less it is cleared at once.
            while (rcmcounter > 1)
            {
                Thread.Sleep(1000);
                rcmcounter--;
            }
            handler.SendMessage("/rcc_all");
        }

        /// <summary>
        /// Sends a message to every connection whose racer is flagged as an admin. Any exception is
        /// printed to the console and not passed on to the caller.
        /// </summary>
        public void AdminCall(string message) //send messages to admins
        {
            try
            {
                lock (racerDatabase)
                {                    
                    foreach (DictionaryEntry entry in racerDatabase)
                    {
                        lfsracer racer = (lfsracer)entry.Value;
                        if (racer.isadmin == true)
                        {
                            handler.SendMessageToConnection(message, racer.connectionid);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
