/*
 * Groups trace messages into trace objects. ISDU transfers and event buffer reads are folded into
 * containers, idle and interleaved PD messages are collected into TraceIDLE runs, and all other
 * messages are added as they are. ProcessMessage is called per message with the current list, and
 * the list from the previous call is kept. When a folded transfer is interrupted, its container in
 * that list is replaced in place by its messages. The foldable flags let this happen once per
 * container, after which the rest of the transfer is added message by message.
 */
using System.Collections.Generic;
using System.Linq;
using com.galnoria.jaltelix.IoLink.Model;

namespace com.galnoria.jaltelix.IoLink.Parser
{
	internal class OnRequestDataParser
	{
		private TraceMessage prevMessage;
		private ISDUParser isduParser;
		private EventParser eventParser;
		private List<TraceObject> traceObjects;
		private List<TraceObject> prevTraceObjects;
		private bool isISDUFoldable = true;
		private bool isEventFoldable = true;

		public OnRequestDataParser()
		{
			isduParser = new ISDUParser();
			eventParser = new EventParser();
		}

		public bool IsIdle
		{
			get {
				return isduParser.State == ISDUState.Idle && eventParser.State == EventState.Idle;
			}
		}

		/// <summary>
		/// The event flag check runs before prevMessage is updated, so it still sees the previous
		/// message.
		/// </summary>
		public void ProcessMessage(TraceMessage message, List<TraceObject> traceObjects)
		{
			this.traceObjects = traceObjects;
			if (message.ch == MessageChannel.Unknown)
				AddTraceObject(message);
			else if (message.ch == MessageChannel.PD)
				InsertInterleavePD(message);
			else
				ParseOD(message);
			checkEventFlagConsistency(message);
			prevMessage = message;
			prevTraceObjects = traceObjects;
		}

		private void UnfoldISDU(TraceMessage message)
		{
			// A non-ISDU message cuts a running ISDU short: the container is replaced in place in
			// the earlier list by its messages, and its first message keeps a reference to it.
			if (message.OD == null || message.ch != MessageChannel.ISDU)
			{
				if (isduParser.State != ISDUState.Idle && isISDUFoldable)
				{
					isISDUFoldable = false;
					((TraceMessage)isduParser.ISDU.TraceObjects[0]).ISDU = isduParser.ISDU;
					int at = prevTraceObjects.IndexOf(isduParser.ISDU);
					prevTraceObjects.RemoveAt(at);
					prevTraceObjects.InsertRange(at, isduParser.ISDU.TraceObjects);
					// Once unfolded, the container holds no list, and isISDUFoldable sends later
					// messages of this transfer to AddTraceObject.
					isduParser.ISDU.TraceObjects = null;
				}
			}
		}

		/// <summary>
		/// While an ISDU or event read runs and the last object is a container, the PD message goes
		/// into it; when both are idle, it joins an idle run; otherwise it is appended alone.
		/// </summary>
		private void InsertInterleavePD(TraceMessage message)
		{
			if (lastTraceObj is TraceObjectContainer)
			{
				if (isduParser.State != ISDUState.Idle || eventParser.State != EventState.Idle)
				{
					(lastTraceObj as TraceObjectContainer).TraceObjects.Add(message);
					return;
				}
			}
			if (isduParser.State == ISDUState.Idle && eventParser.State == EventState.Idle)
			{
				ParseIDLE(message);
				return;
			}
			traceObjects.Add(message);
		}

		private void ParseOD(TraceMessage message)
		{
			// Unfolding runs before dispatch, so an interrupted container is replaced before the
			// current message is placed.
			UnfoldISDU(message);
			UnfoldEventBuffer(message);
			if (message.OD != null)
			{
				switch (message.ch)
				{
					case MessageChannel.EVENT:
						ParseEvent(message);
						return;
					case MessageChannel.ISDU:
						ParseISDU(message);
						return;
					default:
						AddTraceObject(message);
						return;
				}
			}
			if (message.type == MesType.ISDUIdle)
			{
				ParseIDLE(message);
				return;
			}
			AddTraceObject(message);
		}

		/// <summary>
		/// Compares the ISDU state before and after GetOD. Leaving Idle starts a new container, a
		/// running or just-finished transfer adds to it, and Idle before and after is an error
		/// unless the message is an ISDU idle message.
		/// </summary>
		private void ParseISDU(TraceMessage message)
		{
			var state = isduParser.State;
			isduParser.GetOD(message);
			if (state == ISDUState.Idle && isduParser.State != ISDUState.Idle)
			{
				isISDUFoldable = true;
				AddTraceObject(isduParser.ISDU);
				isduParser.ISDU.TraceObjects.Add(message);
			}
			else if (isduParser.State != ISDUState.Idle || (state != ISDUState.Idle && isduParser.State == ISDUState.Idle))
			{
				if (isISDUFoldable)
					isduParser.ISDU.TraceObjects.Add(message);
				else
					AddTraceObject(message);
			}
			else if (message.type != MesType.ISDUIdle)
			{
				message.Errors.Add("Such message is not expected. There was no ISDU start before or there was an error in previous ISDU.");
				AddTraceObject(message);
			}
			else
				ParseIDLE(message);
		}

		/// <summary>
		/// Falls back to the previous list when the current one is empty, so grouping continues
		/// across lists.
		/// </summary>
		private object lastTraceObj
		{
			get {
				if (traceObjects.Count > 0)
					return traceObjects.Last();
				if (prevTraceObjects != null && prevTraceObjects.Count > 0)
					return prevTraceObjects.Last();
				return null;
			}
		}

		/// <summary>
		/// Appends to the last TraceIDLE, or to the event buffer while an event read runs;
		/// otherwise it starts a new TraceIDLE.
		/// </summary>
		private void ParseIDLE(TraceMessage message)
		{
			TraceObjectContainer idle;
			if (lastTraceObj is TraceIDLE)
				idle = (TraceIDLE)lastTraceObj;
			else if (lastTraceObj is TraceEventBuffer && eventParser.State != EventState.Idle)
				idle = lastTraceObj as TraceEventBuffer;
			else
			{
				idle = new TraceIDLE();
				AddTraceObject(idle);
			}
			if (idle != null && message.IsError)
				idle.Errors.Add("One of internal messages has an error");
			// Keeps Count below int.MaxValue - 1; any further messages are dropped.
			if (idle.TraceObjects.Count < int.MaxValue - 1)
				idle.TraceObjects.Add(message);
		}

		private void UnfoldEventBuffer(TraceMessage message)
		{
			bool isNotODMessage = message.ch == MessageChannel.EVENT || message.type == MesType.ISDUIdle;
			// Folding ends on a message with no OD or on one that is neither on the event channel
			// nor an ISDU idle message.
			bool isFoldingFinished = message.OD == null || !isNotODMessage;
			if (eventParser.State != EventState.Idle && isFoldingFinished && isEventFoldable)
			{
				isEventFoldable = false;
				((TraceMessage)eventParser.EventBuffer.TraceObjects[0]).EventBuffer = eventParser.EventBuffer;
				int at = prevTraceObjects.IndexOf(eventParser.EventBuffer);
				prevTraceObjects.RemoveAt(at);
				prevTraceObjects.InsertRange(at, eventParser.EventBuffer.TraceObjects);
				eventParser.EventBuffer.TraceObjects = null;
			}
		}

		private void ParseEvent(TraceMessage message)
		{
			// The error is recorded, but the message is still parsed as an event.
			if (prevMessage != null && !prevMessage.IsError && !prevMessage.eventFlag)
				message.Errors.Add("Master message with event channel is not expected. Previous device message has no event flag.");
			var state = eventParser.State;
			eventParser.GetOD(message);
			if (state == EventState.Idle && eventParser.State != EventState.Idle)
			{
				isEventFoldable = true;
				AddTraceObject(eventParser.EventBuffer);
				eventParser.EventBuffer.TraceObjects.Add(message);
			}
			else if (eventParser.State != EventState.Idle || (state != EventState.Idle && eventParser.State == EventState.Idle))
			{
				if (isEventFoldable)
					eventParser.EventBuffer.TraceObjects.Add(message);
				else
					AddTraceObject(message);
			}
			else
			{
				message.Errors.Add("Such message with event channel is not expected.");
				AddTraceObject(message);
			}
		}

		private void checkEventFlagConsistency(TraceMessage message)
		{
			// An ISDU message right after a device frame that raised the event flag, while no
			// event read is running, is an error.
			if (prevMessage != null && prevMessage.eventFlag && prevMessage.dir != MessageDirection.Write && message.ch == MessageChannel.ISDU && eventParser.State == EventState.Idle)
				message.Errors.Add("Previous device message has event flag. Master message with ISDU channel is not expected.");
			// During an event read, every device frame except the event-channel writes must keep
			// the event flag; otherwise both the message and the buffer get errors.
			if (message.DeviceMessage != null && eventParser.State != EventState.Idle)
			{
				if (message.ch != MessageChannel.EVENT || message.dir != MessageDirection.Write)
				{
					if (!message.eventFlag)
					{
						message.Errors.Add("Event buffer is being read out. Device should keep event flag.");
						eventParser.EventBuffer.Errors.Add("Device did not always keep event flag during event buffer reading out.");
					}
				}
			}
		}

		private void AddTraceObject(TraceObject traceObject)
		{
			traceObjects.Add(traceObject);
		}
	}
}
