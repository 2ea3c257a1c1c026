/*
 * Infers the On-request Data length, the PD in and PD out lengths and the M-sequence type of one
 * communication mode from trace messages, writing them into a shared TraceModeParameters in place.
 * Infer is called once per message. It applies the interleave or sequence-type check, then values
 * from the direct page, then arithmetic on the byte counts of the message, and finally remembers
 * the message for comparisons on the next call. Lengths hold -1 until they are known. ModeParser
 * builds a fresh instance when it switches mode, which also resets prevMessage and idleCounter.
 */
using com.galnoria.jaltelix.IoLink.Model;
using System.Linq;

namespace com.galnoria.jaltelix.IoLink.Parser
{
	internal class ModeParametersParser
	{
		private TraceModeParameters modePars;
		/// <summary>
		/// Counts ISDU idle messages; Infer only processes the first one and rejects every later
		/// one at its early return.
		/// </summary>
		private int idleCounter;
		/// <summary>
		/// The last message that got past the early return in Infer, errors added during processing
		/// included; InferODlengthFromPrevMessage compares its master frame size with the current
		/// one.
		/// </summary>
		private TraceMessage prevMessage;

		public ModeParametersParser(TraceModeParameters modePars)
		{
			this.modePars = modePars;
		}

		/// <summary>
		/// True only when the sequence type, the mode name and all three lengths are known; Infer
		/// stores the result in IsCompletelyDefined after each pass.
		/// </summary>
		private bool isModeCompletelyDefined()
		{
			return (this.modePars.MSeqType != MSeqType.Unknown) && (this.modePars.Name != IOLinkMode.Unknown) && (this.modePars.ODLength != -1) && (this.modePars.PDInLength != -1) && (this.modePars.PDOutLength != -1);
		}

		/// <summary>
		/// Returns true when any parameter changed and the message still has no error afterwards.
		/// </summary>
		public bool Infer(TraceMessage message, DirectPage directPage)
		{
			// Infer skips errored messages and any ISDU idle message after the first. Once both
			// the mode parameters and the direct page are complete, it skips every message.
			if (message.IsError || message.type == MesType.ISDUIdle && idleCounter > 0 || modePars.IsCompletelyDefined && directPage.IsCompletelyDefined)
				return false;
			if (message.type == MesType.ISDUIdle)
				idleCounter++;
			// The || short-circuits, so UpdateMseqTypeFromMessage is not called on the message
			// that switches to interleave; CheckInterleave has already taken the sequence type
			// from it.
			var isInterleaveOrMseqTypeUpdated = CheckInterleave(message) || UpdateMseqTypeFromMessage(message);
			var isUpdatedFromDirectPage = UpdateModeParametersUsingDirectPage(message, directPage);
			var isInferredFromMessage = InferFromMessage(message);
			// Errors that the helpers add, such as a direct page mismatch, turn the result false
			// even when some parameters were changed.
			var isUpdated = (isInterleaveOrMseqTypeUpdated | isUpdatedFromDirectPage | isInferredFromMessage) && !message.IsError;
			prevMessage = message;
			modePars.IsCompletelyDefined = isModeCompletelyDefined();
			return isUpdated;
		}

		private bool CheckInterleave(TraceMessage message)
		{
			// Only the first PD-channel message of the mode changes anything: it fixes all three
			// lengths at 2 bytes and takes the message's sequence type.
			if (message.ch == MessageChannel.PD && !modePars.IsInterleave)
			{
				modePars.IsInterleave = true;
				modePars.ODLength = 2;
				modePars.PDInLength = 2;
				modePars.PDOutLength = 2;
				modePars.MSeqType = message.mseqType;
				return true;
			}
			return false;
		}

		private bool UpdateMseqTypeFromMessage(TraceMessage message)
		{
			// A Reserved sequence type never sets the parameter, and a type that is already known
			// is not overwritten here.
			if (message.mseqType != MSeqType.Reserved && modePars.MSeqType == MSeqType.Unknown)
			{
				modePars.MSeqType = message.mseqType;
				return true;
			}
			return false;
		}

		/// <summary>
		/// The first argument only collects errors. Only the Startup, Preoperate and Operate modes
		/// are handled, so an Unknown mode is left untouched.
		/// </summary>
		private bool UpdateModeParametersUsingDirectPage(WithError withError, DirectPage directPage)
		{
			bool isUpdated = false;
			switch (modePars.Name)
			{
				case IOLinkMode.Startup:
					// If any length is missing, all three are set (OD 1, PD 0 and 0), including
					// one that was already known.
					if (modePars.ODLength == -1 || modePars.PDInLength == -1 || modePars.PDOutLength == -1)
					{
						modePars.ODLength = 1;
						modePars.PDInLength = 0;
						modePars.PDOutLength = 0;
						isUpdated = true;
					}
					break;
				case IOLinkMode.Preoperate:
					// A sequence type mismatch records an error and skips the length updates for
					// this message.
					if (directPage.MSeqTypePreoper != MSeqType.Unknown && modePars.MSeqType != directPage.MSeqTypePreoper)
					{
						withError.Errors.Add("Sequence type does not equal one, inferred before for preoperate mode: " + directPage.MSeqTypePreoper);
						break;
					}
					if (directPage.ODlengthPreoper != -1 && modePars.ODLength != directPage.ODlengthPreoper)
					{
						modePars.ODLength = directPage.ODlengthPreoper;
						isUpdated = true;
					}
					// PD lengths are forced to 0 in Preoperate.
					if (modePars.PDInLength != 0 || modePars.PDOutLength != 0)
					{
						modePars.PDInLength = 0;
						modePars.PDOutLength = 0;
						isUpdated = true;
					}
					break;
				case IOLinkMode.Operate:
					// The mismatch error is raised only outside interleave mode. A non-interleave
					// direct page copies each known Operate length, overriding values inferred
					// from messages; an interleave page sets 2/2/2 once.
					if (directPage.MSeqTypeOper != MSeqType.Unknown && modePars.MSeqType != directPage.MSeqTypeOper && !modePars.IsInterleave)
						withError.Errors.Add("Sequence type does not equal one, inferred before for operate mode: " + directPage.MSeqTypeOper);
					else if (!directPage.IsInterleave)
					{
						if (directPage.PDInLenOper != -1)
						{
							modePars.PDInLength = directPage.PDInLenOper;
							isUpdated = true;
						}
						if (directPage.PDOutLenOper != -1)
						{
							modePars.PDOutLength = directPage.PDOutLenOper;
							isUpdated = true;
						}
						if (directPage.ODlengthOper != -1)
						{
							modePars.ODLength = directPage.ODlengthOper;
							isUpdated = true;
						}
					}
					else if (!modePars.IsInterleave)
					{
						modePars.IsInterleave = true;
						modePars.PDInLength = 2;
						modePars.PDOutLength = 2;
						modePars.ODLength = 2;
						isUpdated = true;
					}
					break;
			}
			return isUpdated;
		}

		/// <summary>
		/// Derives lengths from data byte counts according to the message's sequence type. A master
		/// frame counts 2 bytes beyond its payload and a device frame counts 1, so a Type1 write
		/// with 4 master bytes gives an OD length of 2.
		/// </summary>
		private bool InferFromMessage(TraceMessage message)
		{
			var masterMsgData = message.MasterMessage.DataBytes;
			var deviceMsgData = message.DeviceMessage.DataBytes;
			bool isUpdated = false;
			switch (message.mseqType)
			{
				// Type0 only fills unknown values: OD 1, PD 0 and 0.
				case MSeqType.Type0:
					if (modePars.ODLength == -1)
					{
						modePars.ODLength = 1;
						isUpdated = true;
					}
					if (modePars.PDInLength == -1)
					{
						modePars.PDInLength = 0;
						isUpdated = true;
					}
					if (modePars.PDOutLength == -1)
					{
						modePars.PDOutLength = 0;
						isUpdated = true;
					}
					break;
				case MSeqType.Type1:
					// Type1 infers from a PD-channel message only in interleave mode.
					if (message.ch != MessageChannel.PD || modePars.IsInterleave)
					{
						if (modePars.ODLength == -1)
						{
							if (message.dir == MessageDirection.Write)
							{
								modePars.ODLength = masterMsgData.Count - 2;
								isUpdated = true;
							}
							else
							{
								modePars.ODLength = deviceMsgData.Count - 1;
								isUpdated = true;
							}
						}
						if (modePars.PDInLength == -1)
						{
							modePars.PDInLength = 0;
							isUpdated = true;
						}
						if (modePars.PDOutLength == -1)
						{
							modePars.PDOutLength = 0;
							isUpdated = true;
						}
					}
					break;
				case MSeqType.Type2:
					// Type2 implies Operate: an unknown name is set to Operate, and any other name
					// records an error and stops here.
					if (modePars.Name == IOLinkMode.Unknown)
					{
						modePars.Name = IOLinkMode.Operate;
						isUpdated = true;
					}
					else if (modePars.Name != IOLinkMode.Operate)
					{
						message.Errors.Add("Sequence type 2 can be only in Operate");
						return false;
					}
					// All four helpers run in this order on every call, and each one sees the
					// values set by the earlier ones.
					var isPDFromDirection = InferPDlengthsFromRWDirection(message);
					var isPDFromODLength = InferPDlengthsFromODLength(message);
					var isODFromPDLength = InferODlengthFromPDLength(message);
					var isODFromPrevMessage = InferODlengthFromPrevMessage(message);
					return isUpdated | isPDFromDirection | isPDFromODLength | isODFromPDLength | isODFromPrevMessage;
			}
			return isUpdated;
		}

		/// <summary>
		/// On a write, PD in is the device frame count less 1. On a read, PD out is the master
		/// frame count less 2, so 5 master bytes give 3.
		/// </summary>
		private bool InferPDlengthsFromRWDirection(TraceMessage message)
		{
			var masterMsgData = message.MasterMessage.DataBytes;
			var deviceMsgData = message.DeviceMessage.DataBytes;
			bool isUpdated = false;
			if (message.dir == MessageDirection.Write)
			{
				if (modePars.PDInLength == -1)
				{
					modePars.PDInLength = deviceMsgData.Count - 1;
					isUpdated = true;
				}
			}
			else if (modePars.PDOutLength == -1)
			{
				modePars.PDOutLength = masterMsgData.Count - 2;
				isUpdated = true;
			}
			return isUpdated;
		}

		/// <summary>
		/// With OD known, it is subtracted from the frame that carries it: a write with 6 master
		/// bytes and OD 2 gives PD out 2.
		/// </summary>
		private bool InferPDlengthsFromODLength(TraceMessage message)
		{
			var masterMsgData = message.MasterMessage.DataBytes;
			var deviceMsgData = message.DeviceMessage.DataBytes;
			bool isUpdated = false;
			if (modePars.ODLength != -1 && (modePars.PDInLength == -1 || modePars.PDOutLength == -1))
			{
				if (message.dir == MessageDirection.Write)
				{
					if (modePars.PDOutLength == -1)
					{
						modePars.PDOutLength = masterMsgData.Count - 2 - modePars.ODLength;
						isUpdated = true;
					}
					if (modePars.PDInLength == -1)
					{
						modePars.PDInLength = deviceMsgData.Count - 1;
						isUpdated = true;
					}
				}
				else
				{
					if (modePars.PDOutLength == -1)
					{
						modePars.PDOutLength = masterMsgData.Count - 2;
						isUpdated = true;
					}
					if (modePars.PDInLength == -1)
					{
						modePars.PDInLength = deviceMsgData.Count - 1 - modePars.ODLength;
						isUpdated = true;
					}
				}
			}
			return isUpdated;
		}

		/// <summary>
		/// With PD out known, a write yields OD as the master count less 2 less PD out, while a
		/// read only checks PD out. The PD in branch runs only while PD out is unknown.
		/// </summary>
		private bool InferODlengthFromPDLength(TraceMessage message)
		{
			var masterMsgData = message.MasterMessage.DataBytes;
			var deviceMsgData = message.DeviceMessage.DataBytes;
			bool isUpdated = false;
			if (modePars.PDOutLength != -1 && modePars.ODLength == -1)
			{
				if (message.dir == MessageDirection.Write)
				{
					if (modePars.ODLength == -1)
					{
						modePars.ODLength = masterMsgData.Count - 2 - modePars.PDOutLength;
						isUpdated = true;
					}
				}
				else
				{
					if (modePars.PDOutLength != masterMsgData.Count - 2)
					{
						message.Errors.Add("Wrong PD out length: " + (masterMsgData.Count - 2) + ", inferred before: " + modePars.PDOutLength);
					}
				}
			}
			else if (modePars.PDInLength != -1 && modePars.ODLength == -1)
			{
				if (message.dir == MessageDirection.Write)
				{
					if (modePars.PDInLength != deviceMsgData.Count - 1)
					{
						message.Errors.Add("Wrong PD in length: " + (deviceMsgData.Count - 1) + ", inferred before: " + modePars.PDInLength);
					}
				}
				else if (modePars.ODLength == -1)
				{
					modePars.ODLength = deviceMsgData.Count - 1 - modePars.PDInLength;
					isUpdated = true;
				}
			}
			return isUpdated;
		}

		/// <summary>
		/// Compares consecutive messages of the same mode that run in opposite directions. The
		/// difference in master frame size is the OD length: a previous read of 4 bytes followed by
		/// a write of 6 gives OD 2 and PD out 2.
		/// </summary>
		private bool InferODlengthFromPrevMessage(TraceMessage message)
		{
			var masterMsgData = message.MasterMessage.DataBytes;
			var deviceMsgData = message.DeviceMessage.DataBytes;
			bool isUpdated = false;
			if (modePars.ODLength == -1 && prevMessage != null && prevMessage.mode == message.mode)
			{
				if (prevMessage.dir == MessageDirection.Read && message.dir == MessageDirection.Write)
				{
					if (masterMsgData.Count > prevMessage.MasterMessage.DataBytes.Count)
					{
						modePars.ODLength = masterMsgData.Count - prevMessage.MasterMessage.DataBytes.Count;
						// All three lengths are set together here, overwriting any PD length known
						// before.
						modePars.PDOutLength = masterMsgData.Count - 2 - modePars.ODLength;
						modePars.PDInLength = deviceMsgData.Count - 1;
						isUpdated = true;
					}
					else
					{
						message.Errors.Add("Master write message is too short in comparison with previous read one");
					}
				}
				else if (prevMessage.dir == MessageDirection.Write && message.dir == MessageDirection.Read)
				{
					if (prevMessage.MasterMessage.DataBytes.Count > masterMsgData.Count)
					{
						modePars.ODLength = prevMessage.MasterMessage.DataBytes.Count - masterMsgData.Count;
						modePars.PDOutLength = masterMsgData.Count - 2;
						modePars.PDInLength = deviceMsgData.Count - 1 - modePars.ODLength;
						isUpdated = true;
					}
					else
					{
						message.Errors.Add("Master read message is too long in comparison with previous write one");
					}
				}
			}
			return isUpdated;
		}

		/// <summary>
		/// Runs MessageParser.PostParse with the given parameters over each message that has both a
		/// master and a device frame; it uses no instance state.
		/// </summary>
		public static void PropagateUpModeParameters(TraceModeParameters modePars, System.Collections.Generic.List<TraceMessage> messages)
		{
            MessageParser messageParser = new MessageParser();
			foreach (var message in messages)
			{
				if (message.MasterMessage != null && message.DeviceMessage != null)
				{
                    messageParser.PostParse(message, modePars);
				}
			}
		}

		/// <summary>
		/// Records an error when a known OD length is not 1, 2, 8 or 32; a length of -1 passes.
		/// </summary>
		private void CheckODLength(WithError withError)
		{
			if (modePars.ODLength != -1 && modePars.ODLength != 1 && modePars.ODLength != 2 && modePars.ODLength != 8 && modePars.ODLength != 32)
			{
				withError.Errors.Add(string.Concat("Current On-request Data length ", modePars.ODLength, " is impossible. It can be only 1, 2, 8, or 32 bytes"));
			}
		}
	}
}
