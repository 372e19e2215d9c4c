/*
 * Three-argument variant of the string-keyed event bus, sharing its table with every other
 * messenger. Adding removes any earlier copy of the handler before combining, so repeated adds do
 * not duplicate calls. Broadcast calls the Action<T,U,V> stored under the key, ignores an absent
 * key, and throws when the key holds another delegate type.
 */
using System;
using System.Collections.Generic;

namespace VELNOTIX
{
static public class SEMessenger<T,U,V>
{
		static private Dictionary<string, Delegate> eventTable = SEMessengerInternal.eventTable;

		static public void AddListener( string eventType, Action<T,U,V> handler )
		{
			SEMessengerInternal.OnListenerAdding( eventType, handler );
			// When the key holds a different delegate type, this cast throws InvalidCastException.
			eventTable[eventType] = (Action<T,U,V>)Delegate.Remove( (Action<T,U,V>)eventTable[eventType], handler );
			eventTable[eventType] = (Action<T,U,V>)Delegate.Combine( (Action<T,U,V>)eventTable[eventType], handler );
		}

		static public void RemoveListener( string eventType, Action<T,U,V> handler )
		{
			SEMessengerInternal.OnListenerRemoving ( eventType, handler );	
			eventTable[eventType] = (Action<T,U,V>)Delegate.Remove( (Action<T,U,V>)eventTable[eventType], handler );
			SEMessengerInternal.OnListenerRemoved ( eventType );
		}
			
		static public void Broadcast( string eventType, T arg1, U arg2, V arg3 )
		{
			Broadcast ( eventType, arg1, arg2, arg3, SEMessengerInternal.DEFAULT_MODE );
		}

		static public void Broadcast( string eventType, T arg1, U arg2, V arg3, MessengerMode mode )
		{
			SEMessengerInternal.OnBroadcasting ( eventType, mode );

			Delegate delegateHanlder;
			if (eventTable.TryGetValue(eventType, out delegateHanlder))
			{
				Action<T, U, V> del = delegateHanlder as Action<T,U,V>;
				if (del != null)
				{
					// Each subscriber runs in the order it was added, receiving arg1, arg2 and
					// arg3.
					del(arg1, arg2, arg3);
				}
				else
				{
					throw SEMessengerInternal.CreateBroadcastSignatureException(eventType);
				}
			}
		}
}
}
