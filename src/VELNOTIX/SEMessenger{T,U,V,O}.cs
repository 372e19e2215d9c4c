/*
 * Four-argument variant of the event bus, keyed by string in the table shared with the other
 * messengers. A handler added twice still runs once, because it is removed before being combined.
 * Broadcasts pass the four arguments in order to each subscriber of an Action<T,U,V,O>. A key
 * holding another delegate type makes Broadcast throw.
 */
using System;
using System.Collections.Generic;

namespace VELNOTIX
{
static public class SEMessenger<T,U,V,O>
{
		static private Dictionary<string, Delegate> eventTable = SEMessengerInternal.eventTable;

		static public void AddListener( string eventType, Action<T,U,V,O> handler )
		{
			SEMessengerInternal.OnListenerAdding( eventType, handler );
			// This cast throws InvalidCastException when the key already holds a delegate of a
			// different type.
			eventTable[eventType] = (Action<T,U,V,O>)Delegate.Remove( (Action<T,U,V,O>)eventTable[eventType], handler );
			eventTable[eventType] = (Action<T,U,V,O>)Delegate.Combine( (Action<T,U,V,O>)eventTable[eventType], handler );
		}

		static public void RemoveListener( string eventType, Action<T,U,V,O> handler )
		{
			SEMessengerInternal.OnListenerRemoving ( eventType, handler );	
			eventTable[eventType] = (Action<T,U,V,O>)Delegate.Remove( (Action<T,U,V,O>)eventTable[eventType], handler );
			SEMessengerInternal.OnListenerRemoved ( eventType );
		}
			
		static public void Broadcast( string eventType, T arg1, U arg2, V arg3, O arg4 )
		{
			// Forwards to the mode overload with the default mode.
			Broadcast ( eventType, arg1, arg2, arg3, arg4, SEMessengerInternal.DEFAULT_MODE );
		}

		static public void Broadcast( string eventType, T arg1, U arg2, V arg3, O arg4, MessengerMode mode )
		{
			SEMessengerInternal.OnBroadcasting ( eventType, mode );

			Delegate delegateHanlder;
			if (eventTable.TryGetValue(eventType, out delegateHanlder))
			{
				Action<T, U, V, O> del = delegateHanlder as Action<T,U,V,O>;
				if (del != null)
				{
					del(arg1, arg2, arg3, arg4);
				}
				else
				{
					throw SEMessengerInternal.CreateBroadcastSignatureException(eventType);
				}
			}
		}
}
}
