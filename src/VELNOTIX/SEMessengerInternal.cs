/*
 * Keeps one shared table from event name to the combined delegate of its listeners, and runs the
 * checks that adding, removing and broadcasting make against it. Adding registers the name before
 * the signature check. Removing requires a registered name, and OnListenerRemoved drops an entry
 * whose delegate has become null, so a later listener of another signature can take the name.
 * Mismatches throw ListenerException, and a broadcast under REQUIRE_LISTENER with no entry throws
 * BroadcastException.
 */
using System;
using System.Collections.Generic;

namespace VELNOTIX
{
	/// <summary>
	/// The checks shared by every SEMessenger form. An event name keeps one delegate signature for
	/// as long as it has listeners.
	/// </summary>
	static public class SEMessengerInternal
	{
		static public readonly Dictionary<string, Delegate> eventTable = new Dictionary<string, Delegate>();
		static public readonly MessengerMode DEFAULT_MODE = MessengerMode.DONT_REQUIRE_LISTENER;

		static public void OnListenerAdding( string eventType, Delegate listenerBeingAdded )
		{
			if (!eventTable.ContainsKey(eventType))
			{
				// The null entry lets CheckSignature pass for the first listener, whatever its
				// type.
				eventTable.Add(eventType, null);
			}

			CheckSignature(eventType, listenerBeingAdded);
		}

		static public void OnListenerRemoving( string eventType, Delegate listenerBeingRemoved )
		{
			if (!eventTable.ContainsKey(eventType))
			{
				throw new ListenerException("No listener was added for event " + eventType);
			}

			CheckSignature(eventType, listenerBeingRemoved);
		}

		static private void CheckSignature( string eventType, Delegate listener )
		{
			Delegate d = eventTable[eventType];
			// Types must match exactly, so Action<int> and Action<string> clash on one name, while
			// a null entry accepts any type.
			if (d != null && d.GetType() != listener.GetType())
			{
				throw new ListenerException(string.Format("Event {0} has listeners of type {1}, not {2}", eventType, d.GetType().Name, listener.GetType().Name));
			}
		}

		static public void OnListenerRemoved( string eventType )
		{
			if (eventTable.ContainsKey(eventType) && eventTable[eventType] == null)
			{
				eventTable.Remove(eventType);
			}
		}

		static public void OnBroadcasting( string eventType, MessengerMode mode )
		{
			if (mode == MessengerMode.REQUIRE_LISTENER && !eventTable.ContainsKey(eventType))
			{
				throw new BroadcastException("Nobody listens to event " + eventType);
			}
		}

		static public BroadcastException CreateBroadcastSignatureException( string eventType )
		{
			return new BroadcastException("Event " + eventType + " has listeners of another signature");
		}
	}

	public class BroadcastException : Exception
	{
		public BroadcastException( string msg ) : base(msg)
		{
		}
	}

	public class ListenerException : Exception
	{
		public ListenerException( string msg ) : base(msg)
		{
		}
	}
}
