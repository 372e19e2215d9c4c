/*
 * Two-argument variant of the event bus over the shared string-keyed table. Each add removes and
 * then re-combines the handler, leaving one subscription per handler. Broadcast finds the
 * Action<T,U> for the key and invokes it with both arguments. An absent key is ignored, and a key
 * holding any other delegate type raises the signature exception.
 */
using System;
using System.Collections.Generic;

namespace VELNOTIX
{
static public class SEMessenger<T,U>
{
		static private Dictionary<string, Delegate> eventTable = SEMessengerInternal.eventTable;

		static public void AddListener( string eventType, Action<T,U> handler )
		{
			SEMessengerInternal.OnListenerAdding( eventType, handler );
			// A key holding a different delegate type makes this cast throw InvalidCastException.
			eventTable[eventType] = (Action<T,U>)Delegate.Remove( (Action<T,U>)eventTable[eventType], handler );
			eventTable[eventType] = (Action<T,U>)Delegate.Combine( (Action<T,U>)eventTable[eventType], handler );
		}

		static public void RemoveListener( string eventType, Action<T,U> handler )
		{
			SEMessengerInternal.OnListenerRemoving ( eventType, handler );	
			eventTable[eventType] = (Action<T,U>)Delegate.Remove( (Action<T,U>)eventTable[eventType], handler );
			SEMessengerInternal.OnListenerRemoved ( eventType );
		}
			
		static public void Broadcast( string eventType, T arg1, U arg2 )
		{
			Broadcast ( eventType, arg1, arg2, SEMessengerInternal.DEFAULT_MODE );
		}

		static public void Broadcast( string eventType, T arg1, U arg2, MessengerMode mode )
		{
			SEMessengerInternal.OnBroadcasting ( eventType, mode );

			Delegate delegateHanlder;
			if (eventTable.TryGetValue(eventType, out delegateHanlder))
			{
				Action<T, U> del = delegateHanlder as Action<T,U>;
				if (del != null)
				{
					// Both arguments reach every subscriber, in the order the subscribers were
					// added.
					del(arg1, arg2);
				}
				else
				{
					throw SEMessengerInternal.CreateBroadcastSignatureException(eventType);
				}
			}
		}
}
}
