/*
 * Holds alarms in a dictionary keyed by alarm ID, or by alarm ID plus a subkey, and locks that
 * dictionary for every read and write. IDs, Values and enumeration hand out copied lists, so
 * callers iterate without holding the lock. ShutDown shuts down each held alarm, then empties and
 * drops the dictionary.
 */
using System.Collections;
using System.Collections.Generic;

using Torrimex.Obdatra.Alarm;

namespace Torrimex.Obdatra.AlarmManagement
{
	internal class AlarmsCollection : IAlarms, IEnumerable
	{
		private Dictionary<string, IAlarm> _Alarms = new Dictionary<string, IAlarm>();
		
		public AlarmsCollection()
		{

		}

		public void Add(IAlarm alarm)
		{
			lock (_Alarms)
			{
				_Alarms.Add(alarm.AlarmID, alarm);
			}
		}

		public void Add(IAlarm alarm, string subkey)
		{
			// Keys are plain concatenation: ID "A" with subkey "7" gives "A7"; Dictionary.Add
			// throws on a duplicate key.
			var key = alarm.AlarmID + subkey;
			lock (_Alarms)
			{
				_Alarms.Add(key, alarm);
			}
		}

		/// <summary>
		/// Removes the specified alarm
		/// </summary>
		public void Remove(string key)
		{
			lock (_Alarms)
			{
				_Alarms.Remove(key);
			}
		}

		public ICollection IDs
		{
			get { lock (_Alarms) { return new List<string>(_Alarms.Keys); } }
		}

		public List<IAlarm> Values
		{
			get { lock (_Alarms) { return new List<IAlarm>(_Alarms.Values); } }
		}

		public IAlarm GetAlarm(string id)
		{
			IAlarm result;
			lock (_Alarms)
			{
				return _Alarms.TryGetValue(id, out result) ? result : null;
			}
		}

		/// <summary>
		/// GetEnumerator() is called for a foreach loop.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return Values.GetEnumerator();
		}

		public void ShutDown()
		{
			if (_Alarms != null)
			{
				lock (_Alarms)
				{
					foreach (var item in _Alarms.Values)
					{
						item.ShutDown();
					}
					_Alarms.Clear();
					_Alarms = null;
				}
			}
		}
	}
}
