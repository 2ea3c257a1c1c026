/*
 * Tracks mode changes in a trace. Commands and breaks in communication decide when a new mode
 * starts; each call returns a new TraceMode for the caller to take over, or null when the mode
 * stays. Every switch replaces the ModeParametersParser with one bound to the new mode's
 * parameters, so the property must be read again after each call. MonitorCommlost raises the
 * lost-communication counter, and CheckStartOfNewCommunication reads and resets it.
 */
using com.galnoria.jaltelix.IoLink.Model;

namespace com.galnoria.jaltelix.IoLink.Parser
{
	internal class ModeParser
	{
		private ModeParametersParser modeParametersParser;
		private TraceMessage prevMessage;
		/// <summary>
		/// Incremented when both the current and the last message lack a valid device frame; only a
		/// value of exactly 2 counts as a new communication.
		/// </summary>
		private int commlostErrorCounter;

		public ModeParser(TraceObj trace, TraceModeParameters modePars)
		{
            modeParametersParser = new ModeParametersParser(modePars);
		}

		public ModeParametersParser ModeParametersParser
		{
			get {
				return modeParametersParser;
			}
		}

		/// <summary>
		/// True for a master frame whose device frame is missing or marked as an error.
		/// </summary>
		private bool noDeviceMessage(TraceMessage message)
		{
			return message.MasterMessage != null && (message.DeviceMessage == null || message.DeviceMessage.Error);
		}

		public void MonitorCommlost(TraceMessage message, TraceMessage lastMessage)
		{
			if (noDeviceMessage(message))
			{
				if (lastMessage != null && noDeviceMessage(lastMessage))
				{
					commlostErrorCounter++;
				}
			}
		}

		/// <summary>
		/// The first call only stores the message. A new communication starts when the counter has
		/// reached 2, the previous command was Fallback, or a Type0 message follows a non-Type0
		/// one. It switches to Startup unless the mode is already Startup.
		/// </summary>
		public TraceMode CheckStartOfNewCommunication(TraceMessage message, TraceModeParameters modePars)
		{
			if (prevMessage == null)
			{
				prevMessage = message;
				return null;
			}
			bool isNewCommunication = commlostErrorCounter == 2;
			if (isNewCommunication)
			{
				commlostErrorCounter = 0;
			}
			bool isFallback = prevMessage.command == IOLinkCommand.Fallback;
			bool isType0AfterType12 = message.mseqType == MSeqType.Type0 && prevMessage.mseqType != MSeqType.Type0;
			var isStartOfNewCommunication = isNewCommunication || isFallback || isType0AfterType12;
			message.startOfNewCommunication = isStartOfNewCommunication;
			prevMessage = message;
			if (isStartOfNewCommunication && modePars.Name != IOLinkMode.Startup)
			{
				message.mode = IOLinkMode.Startup;
				return switchToNewMode(IOLinkMode.Startup);
			}
			return null;
		}

		/// <summary>
		/// The command is read from the first OD byte. isModeParsChanged is true when the current
		/// mode's name was filled in place rather than a new mode returned.
		/// </summary>
		public TraceMode ParseCommand(TraceMessage message, TraceModeParameters modePars, DirectPage dirPage, out bool isModeParsChanged)
		{
			// The cast does not check the range, so values outside the enum reach the default
			// branch and record an error.
			var command = (IOLinkCommand)message.OD[0];
			message.command = command;
			isModeParsChanged = false;
			switch (command)
			{
				case IOLinkCommand.Fallback:
					return null;
				case IOLinkCommand.MasterIdent:
				case IOLinkCommand.DeviceIdent:
					// Ident commands are valid only in Startup or Unknown mode; an Unknown mode
					// becomes Startup.
					if (modePars.Name != IOLinkMode.Startup && modePars.Name != IOLinkMode.Unknown)
					{
						message.Errors.Add("Master or device ident command can come only in startup mode");
						return null;
					}
					if (modePars.Name == IOLinkMode.Unknown)
					{
						modePars.Name = IOLinkMode.Startup;
						isModeParsChanged = true;
					}
					return null;
				case IOLinkCommand.Startup:
					if (modePars.Name != IOLinkMode.Startup)
						return switchToNewMode(IOLinkMode.Startup);
					return null;
				case IOLinkCommand.Preoperate:
					if (modePars.Name != IOLinkMode.Startup && modePars.Name != IOLinkMode.Unknown)
					{
						message.Errors.Add("Preoperate command can come only in startup mode");
						return null;
					}
					if (modePars.Name == IOLinkMode.Unknown)
					{
						modePars.Name = IOLinkMode.Startup;
						isModeParsChanged = true;
					}
					return switchToNewMode(IOLinkMode.Preoperate);
				case IOLinkCommand.Operate:
					if (modePars.Name == IOLinkMode.Operate)
						return null;
					// If the revision is "1.0" or the Preoperate sequence type is known and not
					// Type0, a Type0 Operate command in an Unknown mode marks the current mode as
					// Startup before switching.
					var isInferredPreoperate = dirPage.MSeqTypePreoper != MSeqType.Type0 && dirPage.MSeqTypePreoper != MSeqType.Unknown;
					if (dirPage.RevisionID == "1.0" || isInferredPreoperate)
					{
						if (message.mseqType == MSeqType.Type0 && modePars.Name == IOLinkMode.Unknown)
						{
							modePars.Name = IOLinkMode.Startup;
							isModeParsChanged = true;
						}
					}
					return switchToNewMode(IOLinkMode.Operate);
				case IOLinkCommand.ProcessDataOutputOperate:
					if (modePars.Name != IOLinkMode.Operate && modePars.Name != IOLinkMode.Unknown)
					{
						message.Errors.Add("Operate (PD Out Valid) command can come only in operate mode");
						return null;
					}
					if (modePars.Name == IOLinkMode.Unknown)
					{
						modePars.Name = IOLinkMode.Operate;
						isModeParsChanged = true;
					}
					return null;
				default:
					message.Errors.Add("Unknown IO-Link command");
					return null;
			}
		}

		/// <summary>
		/// Creates the new mode with only its name set and rebinds the parameter parser to it.
		/// </summary>
		private TraceMode switchToNewMode(IOLinkMode modeName)
		{
			var traceMode = new TraceMode();
			traceMode.Parameters.Name = modeName;
			modeParametersParser = new ModeParametersParser(traceMode.Parameters);
			return traceMode;
		}
	}
}
