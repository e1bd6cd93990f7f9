/*
 * Keeps one on/off alarm state per kind (configuration, MQ state, send, duplicate configuration)
 * for a single named MQ destination, and reports each change to the status channel
 * `cynotor.ng.fcr` as a `StatusMessage` of type `eError` or `eOk`, with a matching trace line.
 * Each On and Off pair shares one nullable flag. A message goes out only when the flag changes, so
 * repeated calls in the same direction are silent. Because the flags start as null, the very first
 * call of either direction always sends. For example: null, then Off sends `eOk` and sets false;
 * Off again sends nothing; On sends `eError` and sets true.
 */
using Cynotor.Ng.Fcr;

namespace Cynotor.Ng.Connections.MsMQ.Private
{
    class MQalarm
    {
        /// <summary>
        /// Null means no report has been sent yet. true and false record which message, `eError` or
        /// `eOk`, went out last.
        /// </summary>
        private bool? _FcrConfigAlarmOn = null;
        private bool? _FcrSendAlarmOn = null;
        private bool? _FcrDuplicatConfigAlarmOn = null;
        private bool? _FcrMqStateAlarmOn = null;
        /// <summary>
        /// Destination name put into every log line and into each message's `eFieldMQdestination`
        /// key field.
        /// </summary>
        private string _sName;

        public MQalarm(string sName)
        {
            _sName = sName;
        }

        #region Configuration alarms

        public void FcrConfigAlarmOn() 
        {
            // The check `!= true` also passes for null, so the first On sends even though no Off
            // came before it.
            if (_FcrConfigAlarmOn != true)
            {
                _FcrConfigAlarmOn = true;
                // The `{{{0}}}` format escapes braces, so a name `abc` is logged as `{abc}`.
                cynotor.ng.logtrace.Log("Configuration alarm on for MQ {{{0}}}", _sName);
                var msg = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorConfigurationError);
                msg.AddKeyField(StatusInterfaceData.EField.eFieldMQdestination, _sName);
                // The description is added as a key field here, and `FcrConfigAlarmOff` adds the
                // same text the same way, so the on and off messages carry identical key fields.
                msg.AddKeyField(StatusInterfaceData.EField.eFieldMessageQueueErrorDescription, "Missing configuration for MQ destination for this process");
                cynotor.ng.fcr.Send(msg);
            }
        }

        public void FcrConfigAlarmOff() 
        {
            if (_FcrConfigAlarmOn != false)
            {
                _FcrConfigAlarmOn = false;
                cynotor.ng.logtrace.Log("Configuration alarm off for MQ {{{0}}}", _sName);
                var msg = new StatusMessage(StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorConfigurationError);
                msg.AddKeyField(StatusInterfaceData.EField.eFieldMQdestination, _sName);
                msg.AddKeyField(StatusInterfaceData.EField.eFieldMessageQueueErrorDescription, "Missing configuration for MQ destination for this process");
                cynotor.ng.fcr.Send(msg);
            }
        }

        #endregion

        #region MQ state alarms

        public void FcrMqStateAlarmOn(MQoperationalstate.MQState state) 
        {
            if (_FcrMqStateAlarmOn != true)
            {
                _FcrMqStateAlarmOn = true;
                cynotor.ng.logtrace.Log("MQ state alarm on for MQ {{{0}}} state {{{1}}}", _sName, state);
                var msg = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorConfigurationError);
                msg.AddKeyField(StatusInterfaceData.EField.eFieldMQdestination, _sName);
                // The state goes in as a plain field, not a key field, so only the destination
                // name keys this message.
                msg.AddField(StatusInterfaceData.EField.eFieldMessageQueueErrorDescription, $"Message service state is {state.ToString()}");
                cynotor.ng.fcr.Send(msg);
            }
        }

        public void FcrMqStateAlarmOff() 
        {
            if (_FcrMqStateAlarmOn != false)
            {
                _FcrMqStateAlarmOn = false;
                cynotor.ng.logtrace.Log("MQ state alarm off for MQ {{{0}}}", _sName);
                var msg = new StatusMessage(StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorConfigurationError);
                msg.AddKeyField(StatusInterfaceData.EField.eFieldMQdestination, _sName);
                // The off message always reports `ServiceRunning`, whatever state the On call was
                // given.
                msg.AddField(StatusInterfaceData.EField.eFieldMessageQueueErrorDescription, $"Message service state is {MQoperationalstate.MQState.ServiceRunning}");
                cynotor.ng.fcr.Send(msg);
            }
        }

        #endregion

        #region Send alarms

        public void FcrSendAlarmOn(string sError, string sRemoteAddress, string sRemoteQueue) 
        {
            // While this alarm is on, later calls with a different error, address or queue are
            // dropped until `FcrSendAlarmOff` resets the flag.
            if (_FcrSendAlarmOn != true)
            {
                _FcrSendAlarmOn = true;
                cynotor.ng.logtrace.Log("Send alarm on for MQ {{{0}}} reason {{{1}}}", _sName, sError);
                var msg = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorMQWriteFailure);
                msg.AddKeyField(StatusInterfaceData.EField.eFieldMQdestination, _sName);
                msg.AddKeyField(StatusInterfaceData.EField.eFieldMessageQueueName, sRemoteQueue);
                msg.AddKeyField(StatusInterfaceData.EField.eFieldAddress, sRemoteAddress);
                msg.AddField(StatusInterfaceData.EField.eFieldMessageQueueErrorDescription, sError);
                cynotor.ng.fcr.Send(msg);
            }
        }

        /// <summary>
        /// The address and queue become key fields, so they match the on message's keys only when
        /// the caller passes the same values.
        /// </summary>
        public void FcrSendAlarmOff(string sRemoteAddress, string sRemoteQueue) 
        {
            if (_FcrSendAlarmOn != false)
            {
                _FcrSendAlarmOn = false;
                cynotor.ng.logtrace.Log("Send alarm off for MQ {{{0}}}", _sName);
                var msg = new StatusMessage(StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorMQWriteFailure);
                msg.AddKeyField(StatusInterfaceData.EField.eFieldMQdestination, _sName);
                msg.AddKeyField(StatusInterfaceData.EField.eFieldMessageQueueName, sRemoteQueue);
                msg.AddKeyField(StatusInterfaceData.EField.eFieldAddress, sRemoteAddress);
                msg.AddField(StatusInterfaceData.EField.eFieldMessageQueueErrorDescription, "Writing ok now");
                cynotor.ng.fcr.Send(msg);
            }
        }

        #endregion

        #region Duplicate config alarms

        public void FcrDuplicateConfigAlarmOn(string sDuplicateKey) 
        {
            // While this alarm is on, a second duplicate key is not reported; only the key from
            // the call that raised the alarm appears in the message.
            if (_FcrDuplicatConfigAlarmOn != true)
            {
                _FcrDuplicatConfigAlarmOn = true;
                cynotor.ng.logtrace.Log("Configuration alarm on for MQ {{{0}}}", _sName);
                var msg = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorConfigurationError);
                msg.AddKeyField(StatusInterfaceData.EField.eFieldMQdestination, _sName);
                msg.AddField(StatusInterfaceData.EField.eFieldMessageQueueErrorDescription, $"Duplicate configuration for MQ {{{sDuplicateKey}}} destination for this process");
                cynotor.ng.fcr.Send(msg);
            }
        }

        public void FcrDuplicateConfigAlarmOff() 
        {
            if (_FcrDuplicatConfigAlarmOn != false)
            {
                _FcrDuplicatConfigAlarmOn = false;
                cynotor.ng.logtrace.Log("Configuration alarm off for MQ {{{0}}}", _sName);
                var msg = new StatusMessage(StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorConfigurationError);
                msg.AddKeyField(StatusInterfaceData.EField.eFieldMQdestination, _sName);
                msg.AddField(StatusInterfaceData.EField.eFieldMessageQueueErrorDescription, $"Configuration OK now");
                cynotor.ng.fcr.Send(msg);
            }
        }

        #endregion

    }
}
