/*
 * Single-argument variant of the event bus, using the same string-keyed table as the other
 * messengers. Remove-then-combine on add keeps each handler subscribed only once. Broadcast casts
 * the stored delegate to Action<T>, invokes it with the argument, and skips absent keys. A
 * mismatched delegate type throws the signature exception.
 */
using System;
using System.Collections.Generic;

namespace VELNOTIX
{
static public class SEMessenger<T>
{
		static private Dictionary<string, Delegate> eventTable = SEMessengerInternal.eventTable;

		static public void AddListener( string eventType, Action<T> handler )
		{
			SEMessengerInternal.OnListenerAdding( eventType, handler );
			// When the key already holds a delegate of another type, this cast throws
			// InvalidCastException.
			eventTable[eventType] = (Action<T>)Delegate.Remove( (Action<T>)eventTable[eventType], handler );
			eventTable[eventType] = (Action<T>)Delegate.Combine( (Action<T>)eventTable[eventType], handler );
		}

		static public void RemoveListener( string eventType, Action<T> handler )
		{
			SEMessengerInternal.OnListenerRemoving ( eventType, handler );	
			eventTable[eventType] = (Action<T>)Delegate.Remove( (Action<T>)eventTable[eventType], handler );
			SEMessengerInternal.OnListenerRemoved ( eventType );
		}
			
		static public void Broadcast( string eventType, T arg1 )
		{
			Broadcast ( eventType, arg1, SEMessengerInternal.DEFAULT_MODE );
		}

		static public void Broadcast( string eventType, T arg1, MessengerMode mode )
		{
			SEMessengerInternal.OnBroadcasting ( eventType, mode );

			Delegate delegateHanlder;
			if (eventTable.TryGetValue(eventType, out delegateHanlder))
			{
				Action<T> del = delegateHanlder as Action<T>;
				if (del != null)
				{
					// Subscribers run in the order they were added, each receiving arg1.
					del(arg1);
				}
				else
				{
					throw SEMessengerInternal.CreateBroadcastSignatureException(eventType);
				}
			}
		}
}
}
