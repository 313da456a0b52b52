// Stand-in for the instruments and the client apps of the navigation server, which are other
// programs and devices: it reads their readings and commands from a text stream, one a line, and
// prints the alarm events that the client apps would show.
using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;

using Torrimex.Obdatra.Alarm.Common;
using Torrimex.Obdatra.ChannelManager;
using Torrimex.Obdatra.Common.UnitConversion;
using Torrimex.Obdatra.Data.GlobalData;
using Torrimex.Obdatra.DataCaching;
using Torrimex.Obdatra.EventMediator;
using Torrimex.Obdatra.EventMediatorInterface;
using Torrimex.Obdatra.EventMediatorPublishableEvents;

namespace Torrimex.Obdatra.AlarmManagement
{
    public class ConsoleStandIn
    {
        private readonly TextReader _Input;
        private readonly TextWriter _Output;

        public ConsoleStandIn(TextReader input, TextWriter output)
        {
            _Input = input;
            _Output = TextWriter.Synchronized(output);
        }

        /// <summary>
        /// Does each line until the input ends or says quit.
        /// </summary>
        public void Run()
        {
            EventMediatorFacade.Subscribe(this);
            string line;
            while ((line = _Input.ReadLine()) != null && line.Trim() != "quit")
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                try
                {
                    Do(words);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
                {
                    _Output.WriteLine("cannot do '{0}': {1}", line, e.Message);
                }
            }
            EventMediatorFacade.Unsubscribe(this);
        }

        private void Do(string[] words)
        {
            switch (words[0])
            {
                case "value":
                    GetChannel(words).SetValue(Argument(words, 2));
                    break;
                case "lost":
                    GetChannel(words).SetUnavailable();
                    break;
                case "raise":
                    new RaiseAlarmCmd(Argument(words, 1), words.Skip(2).ToArray()).Execute();
                    break;
                case "clear":
                    new ClearAlarmCmd(Argument(words, 1)).Execute();
                    break;
                case "raise-dynamic":
                    bool raised = AlarmManager.Instance.RaiseDynamicAlarm(Argument(words, 1), int.Parse(Argument(words, 2)), words.Skip(3).ToArray());
                    _Output.WriteLine("raise-dynamic: {0}", raised);
                    break;
                case "clear-dynamic":
                    new ClearDynamicAlarmCmd(Argument(words, 1), Argument(words, 2)).Execute();
                    break;
                case "clear-radar-targets":
                    new ClearRadarTargetAlarmsCmd(Argument(words, 1)).Execute();
                    break;
                case "clear-condition":
                    AlarmManager.Instance.ClearConditionForTheAlarm(Argument(words, 1));
                    break;
                case "guardzone":
                    EventMediatorFacade.Publish(new RadarGuardZoneOnOffChanged(int.Parse(Argument(words, 1)), Argument(words, 2)));
                    break;
                case "ais-lost":
                    EventMediatorFacade.Publish(new AISLostShipAlarmOnChangedEventArgs(bool.Parse(Argument(words, 1))));
                    break;
                case "ais-proximity":
                    EventMediatorFacade.Publish(new AISProximityAlarmOnChangedEventArgs(bool.Parse(Argument(words, 1))));
                    break;
                case "ais-dangerous":
                    EventMediatorFacade.Publish(new AISDangerousShipAlarmChangedEventArgs(bool.Parse(Argument(words, 1))));
                    break;
                case "set":
                    ListDictionary updates = new ListDictionary();
                    updates.Add(Argument(words, 2), Argument(words, 3));
                    DataCache.Instance.AccessDataCache(new UpdateRowAccessor(typeof(AlarmConfiguration).FullName, "Alarm", new object[] { Argument(words, 1) }, updates));
                    break;
                case "units":
                    NauticalFormatProvider.Instance.SetDisplayUnit(Argument(words, 1), Argument(words, 2));
                    break;
                case "triggered":
                    Argument(words, 2);
                    _Output.WriteLine("triggered: {0}", AlarmLogger.CheckIfAlarmWithParametersIsTriggered(words[1], string.Join(" ", words.Skip(2))));
                    break;
                case "delay":
                    IUserAlarmDelayControl delayControl = AlarmManager.Instance.GetUserAlarm(Argument(words, 1));
                    _Output.WriteLine(delayControl == null ? "delay: no delay control" : string.Format("delay: {0} met: {1}", delayControl.Delay, delayControl.DelayConditionMet()));
                    break;
                case "log":
                    foreach (DataRow row in DataCache.Instance.GetDataSet(typeof(AlarmLog)).Tables[0].Select())
                    {
                        _Output.WriteLine("log {0} {1} values={2} {3} triggered={4} cleared={5}", row["AlarmId"], row["AlarmState"], row["AlarmValues"], row["AlarmMessageId"], row["AlarmTriggeredDateTime"], row["AlarmClearedDateTime"]);
                    }
                    break;
                default:
                    throw new ArgumentException("unknown command " + words[0]);
            }
        }

        private static string Argument(string[] words, int index)
        {
            if (index >= words.Length)
            {
                throw new ArgumentException(string.Format("{0} needs {1} argument(s)", words[0], index));
            }
            return words[index];
        }

        private static Channel GetChannel(string[] words)
        {
            Channel channel = ChannelManager.ChannelManager.Instance.GetUserChannelByID(Argument(words, 1)) as Channel;
            if (channel == null)
            {
                throw new ArgumentException("no channel " + words[1]);
            }
            return channel;
        }

        [EventHandler(typeof(AlarmEventArgs), false)]
        private void OnAlarmEvent(Guid alarmEventID, string alarmID, AttributeSetting majorVisualNotification, AttributeSetting minorVisualNotification, AttributeSetting clearsAfterTimeout, int timeoutInSeconds, AlarmLevel alarmLevel, Audible audibleSetting, State alarmState, string alarmMessageID, string[] alarmValues, string alarmUnits, AttributeSetting userSettable)
        {
            _Output.WriteLine("alarm {0} {1} {2} values={3} units={4} level={5}", alarmState, alarmID, alarmMessageID, string.Join("|", alarmValues), alarmUnits, alarmLevel);
        }
    }
}
