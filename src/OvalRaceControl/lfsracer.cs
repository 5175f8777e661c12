/*
 * Holds the state of one racer: identity strings, connection and player ids, status flags, and
 * race figures such as speed, idle and chat counts, lap, position, times and current sector. Each
 * field is reached through a plain get/set property with no checks, so callers own every update
 * and its order.
 */
using System;

namespace OvalRaceControl {
	class lfsracer {
		#region strings
		private string _username;
		private string _playername;
		private string _plate;
		#endregion strings
		#region bytes
		private byte _connectionid;
		private byte _playerid;
		#endregion bytes
		#region bools
		private bool _isadmin;
		private bool _isremote;
		private bool _isvalid;
		private bool _isracing;
		#endregion bools
		#region ints
		private int LapNumber;
		private float speed;
		private int idle;
		private int timeschatted;
		private int Position;
		#endregion ints
		#region TimeSpans
		private TimeSpan LapTime;
		private TimeSpan ElapsedTime;
		#endregion TimeSpans
		#region floats
		/// <summary>
		/// Starts at -1 rather than the default 0, so it differs from the speed field until
		/// LastSpeed is assigned.
		/// </summary>
		private float lastspeed = -1f;
		#endregion floats
		#region DateTimes
		/// <summary>
		/// Reads DateTime.MinValue until lastchat is set.
		/// </summary>
		private DateTime LastChat;
		#endregion DateTimes
		#region Enums
		/// <summary>
		/// _sector defaults to One, the first member with value 0.
		/// </summary>
		public enum SectorNum {
			One,
			Two,
			Three,
			Four
		}
		private SectorNum _sector;
		#endregion Enums

		/// <summary>
		/// Only username and connection id are set here; player name and plate stay null and player
		/// id 0 until assigned.
		/// </summary>
		public lfsracer(string username, byte connectionid) {
			_username = username;
			_connectionid = connectionid;
		}

		public override string ToString() {
			// Space-separated; a null player name formats as empty, so connection 3, player 0,
			// user abc gives "3 0 abc " with a trailing space.
			return String.Format("{0} {1} {2} {3}", connectionid, playerid, username, playername);
		}

		#region accessors
		#region bytes
		public byte connectionid {
			get { return _connectionid; }
			set { _connectionid = value; }
		}
		public byte playerid {
			get { return _playerid; }
			set { _playerid = value; }
		}
		#endregion bytes
		#region strings
		public string username {
			get { return _username; }
			set { _username = value; }
		}
		public string playername {
			get { return _playername; }
			set { _playername = value; }
		}
		#endregion strings
		#region bools
		public bool isadmin {
			get { return _isadmin; }
			set { _isadmin = value; }
		}
		public bool isremote {
			get { return _isremote; }
			set { _isremote = value; }
		}
		public bool isvalid {
			get { return _isvalid; }
			set { _isvalid = value; }
		}
		public string plate {
			get { return _plate; }
			set { _plate = value; }
		}
		public bool isracing {
			get { return _isracing; }
			set { _isracing = value; }
		}
		#endregion bools
		#region numbers
		public float Speed {
			get { return speed; }
			set { speed = value; }
		}
		public float LastSpeed {
			get { return lastspeed; }
			set { lastspeed = value; }
		}
		public int Idle {
			get { return idle; }
			set { idle = value; }
		}
		public int chatted {
			get { return timeschatted; }
			set { timeschatted = value; }
		}
		public DateTime lastchat {
			get { return LastChat; }
			set { LastChat = value; }
		}
		public int lapnumber {
			get { return LapNumber; }
			set { LapNumber = value; }
		}
		public TimeSpan laptime {
			get { return LapTime; }
			set { LapTime = value; }
		}
		public TimeSpan elapsedtime {
			get { return ElapsedTime; }
			set { ElapsedTime = value; }
		}
		public int position {
			get { return Position; }
			set { Position = value; }
		}
		#endregion numbers
		#region enums
		public SectorNum Sector {
			get { return _sector; }
			set { _sector = value; }
		}
		#endregion enums
		#endregion accessors
	}
}
