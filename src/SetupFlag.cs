/*
 * Read-only record that links a data name, a menu data name and a completion flag with a priority
 * parsed from text that may be wrapped in double quotes.
 */
using System;

namespace DRAVEVIO.Robotics.Processes.Gap
{
    public class SetupFlag
    {
        private string _dataName = string.Empty;
        private string _menuDataName = string.Empty;
        private bool _setupCompleted = false;
        private int _priority = 0;

        public string DataName
        {
            get { return _dataName; }
        }

        public bool SetupCompleted
        {
            get { return _setupCompleted; }
        }

        public string MenuDataName
        {
            get { return _menuDataName; }
        }

        public int Priority
        {
            get { return _priority; }
        }

        public SetupFlag(string dataName, string menuDataName, bool setupCompleted, string priority)
        {
            _dataName = dataName;
            _menuDataName = menuDataName;
            _setupCompleted = setupCompleted;
            _priority = 0;
            try
            {
                // Trim removes quotes from both ends, so "\"3\"" gives 3. Any failure, including a
                // null, empty or non-numeric priority, leaves the priority at 0.
                _priority = Int32.Parse(priority.Trim(new char[] { '"' }));
            }
            catch { }
        }
    }
}
