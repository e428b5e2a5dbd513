/*
 * Runs the script at Path through ScriptHost.StartForTray on a System.Threading.Timer, on one of
 * three schedules set by the constructor used. The schedules are every day at a time, at a time on
 * flagged weekdays, or at a fixed interval starting at once. The timer is created and started
 * inside the constructor and calls back on thread-pool threads; the parameterless constructor
 * creates none. HasChanges compares a hash of the path, day flags, time, frequency, unit and run
 * type with the baseline each constructor takes last.
 */
using System;
using System.Threading;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class TimedScriptBE
    {
        public enum FrequencyType
        {
            Seconds,
            Minutes,
            Hours
        }

        public enum RunType
        {
            Daily,
            SpecificDays,
            TimeSpan
        }

        private int _initialHashCode;
        private string _path;
        private bool[] _runOnDay;
        private DateTime _runAtTime;
        private int _frequency;
        private FrequencyType _frequencyUnit;
        private Timer _runThread;
        private RunType _runType;

        public TimedScriptBE()
        {
            // HasChanges compares the current hash against the one taken here. The other
            // constructors take it once their fields are set.
            _initialHashCode = ComputeStateHash();
        }

        public TimedScriptBE(string path, bool[] runOnDay, DateTime runAtTime)
        {
            _runType = RunType.SpecificDays;
            _path = path;
            _runOnDay = runOnDay;
            _runAtTime = runAtTime;

            TimerCallback cb = ProcessSelectedDay;

            // The first run is at runAtTime if it is still ahead, otherwise at the same time on the
            // first day still ahead; after that it runs every 24 hours. Example: created at 14:00
            // for 09:00 today, the first run comes in 19 hours.
            if (DateTime.Now < runAtTime) _runThread = new Timer(cb, null, runAtTime - DateTime.Now, TimeSpan.FromHours(24));
            else
            {
                // Adding the whole days elapsed plus one moves the time past now. Example: for
                // 09:00 two days ago, created at 14:00, 2.2 days have elapsed, the floor is 2, and
                // adding 3 days gives tomorrow at 09:00.
                runAtTime = runAtTime.AddDays(Math.Floor((DateTime.Now - runAtTime).TotalDays) + 1);
                _runThread = new Timer(cb, null, runAtTime - DateTime.Now, TimeSpan.FromHours(24));
            }

            _initialHashCode = ComputeStateHash();
        }

        public TimedScriptBE(string path, DateTime runAtTime)
        {
            _runType = RunType.Daily;
            _path = path;
            _runAtTime = runAtTime;
            TimerCallback cb = ProcessEveryDay;

            // Same first-run rule as the weekday constructor, but here every callback runs the
            // script.
            if (DateTime.Now < runAtTime) _runThread = new Timer(cb, null, runAtTime - DateTime.Now, TimeSpan.FromHours(24));
            else
            {
                runAtTime = runAtTime.AddDays(Math.Floor((DateTime.Now - runAtTime).TotalDays) + 1);
                _runThread = new Timer(cb, null, runAtTime - DateTime.Now, TimeSpan.FromHours(24));
            }
            _initialHashCode = ComputeStateHash();
        }

        public TimedScriptBE(string path, int frequency, FrequencyType fType)
        {
            _runType = RunType.TimeSpan;
            _path = path;
            FrequencyUnits = fType;
            this.Frequency = frequency;

            // The value is in milliseconds, and 60000 remains only when fType matches none of the
            // three units. Example: 5 Minutes gives 5 * 1000 * 60 = 300000. Hour values above 596
            // do not fit in an int.
            int seconds = 60000;
            if (FrequencyUnits == FrequencyType.Seconds) seconds = (frequency * 1000);
            if (FrequencyUnits == FrequencyType.Minutes) seconds = (frequency * 1000 * 60);
            if (FrequencyUnits == FrequencyType.Hours) seconds = (frequency * 1000 * 60 * 60);

            TimerCallback tcb = ProcessInterval;
            // A due time of 0 runs the script right away and then once per period. A period of 0
            // makes the timer fire only once.
            _runThread = new Timer(tcb, null, 0, seconds);
            _initialHashCode = ComputeStateHash();
        }

        private void ProcessEveryDay(object obj)
        {
            ScriptHost sh = new ScriptHost();
            sh.StartForTray(_path);
        }


        private void ProcessSelectedDay(object obj)
        {
            // DayOfWeek counts from Sunday = 0, and adding 6 mod 7 makes index 0 Monday and index
            // 6 Sunday. RunOnDay therefore needs seven entries in that order. Example: Sunday
            // gives (0 + 6) % 7 = 6.
            if (RunOnDay[((int)DateTime.Now.DayOfWeek + 6) % 7])
            {
                ScriptHost sh = new ScriptHost();
                sh.StartForTray(_path);
            }
        }

        private void ProcessInterval(object obj)
        {
            ScriptHost sh = new ScriptHost();
            sh.StartForTray(_path);
            return;
        }

        public FrequencyType FrequencyUnits
        {
            get { return _frequencyUnit; }
            set { _frequencyUnit = value; }
        }

        public RunType Type
        {
            get { return _runType; }
            set { _runType = value; }
        }

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        public bool[] RunOnDay
        {
            get { return _runOnDay; }
            set { _runOnDay = value; }
        }

        public DateTime RunAtTime
        {
            get { return _runAtTime; }
            set { _runAtTime = value; }
        }

        public int Frequency
        {
            get { return _frequency; }
            set { _frequency = value; }
        }

        public Timer RunThread
        {
            get { return _runThread; }
            set { _runThread = value; }
        }

        /// <summary>
        /// The copy keeps the same Timer, day array and baseline hash as the original.
        /// </summary>
        public TimedScriptBE Clone()
        {
            return (TimedScriptBE)this.MemberwiseClone();
        }

        public bool HasChanges()
        {
            // Only the fields in ComputeStateHash count, so replacing RunThread never shows as a
            // change.
            if (_initialHashCode != ComputeStateHash()) return true;
            else return false;
        }

        private int ComputeStateHash()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + (_path == null ? 0 : _path.GetHashCode());
                // A null array adds nothing, not even a length, so null and an empty array hash
                // differently.
                if (_runOnDay != null)
                {
                    hash = hash * 31 + _runOnDay.Length;
                    // True adds 1 and false adds 2, and each step multiplies by 31, so the hash
                    // depends on both the flags and their order.
                    foreach (bool day in _runOnDay) hash = hash * 31 + (day ? 1 : 2);
                }
                hash = hash * 31 + _runAtTime.GetHashCode();
                hash = hash * 31 + _frequency;
                hash = hash * 31 + (int)_frequencyUnit;
                hash = hash * 31 + (int)_runType;
                return hash;
            }
        }

    }
}
