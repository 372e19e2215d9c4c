/*
 * Dispatches parameterless events by string key through the delegate table owned by
 * SEMessengerInternal. That table is the same one the generic messenger variants use, so each key
 * carries one signature. Adding runs the OnListenerAdding hook, then removes and re-adds the
 * handler so repeated adds leave a single subscription. Broadcast invokes the stored Action and
 * does nothing for an absent key. It throws the signature exception when the key holds another
 * delegate type.
 */
using System;
using System.Collections.Generic;

namespace VELNOTIX
{
	static public class SEMessenger
	{
		/// <summary>
		/// Dictionary is a reference type, so this field is the very table that SEMessengerInternal
		/// and every generic variant read and write.
		/// </summary>
		static private Dictionary<string, Delegate> eventTable = SEMessengerInternal.eventTable;

		#region Accessor Funcs
		static public bool HasListener ( string eventType )
		{
			return eventTable.ContainsKey( eventType );
		}
		#endregion

		#region Public Funcs
		static public void AddListener( string eventType, Action handler )
		{
			try
			{
				SEMessengerInternal.OnListenerAdding( eventType, handler );
				eventTable[eventType] = (Action)Delegate.Remove( (Action)eventTable[eventType], handler );
				eventTable[eventType] = (Action)Delegate.Combine( (Action)eventTable[eventType], handler );
			}
			catch
			{
				// After logging, the same steps are retried once, and a second failure propagates
				// to the caller.
				UnityEngine.Debug.Log("AddListener WWWWWWWWWWWWWWWWWWWWWWWWW");
                SEMessengerInternal.OnListenerAdding(eventType, handler);
				eventTable[eventType] = (Action)Delegate.Remove((Action)eventTable[eventType], handler);
				eventTable[eventType] = (Action)Delegate.Combine((Action)eventTable[eventType], handler);
			}
		}

		static public void RemoveListener( string eventType, Action handler )
		{
			SEMessengerInternal.OnListenerRemoving ( eventType, handler );	
			eventTable[eventType] = (Action)Delegate.Remove( (Action)eventTable[eventType], handler );
			SEMessengerInternal.OnListenerRemoved ( eventType );
		}

		static public void Broadcast( string eventType )
		{
			Broadcast ( eventType, SEMessengerInternal.DEFAULT_MODE );
		}

		static public void Broadcast( string eventType, MessengerMode mode )
		{
			SEMessengerInternal.OnBroadcasting ( eventType, mode );

			Delegate delegateHanlder;
			if (eventTable.TryGetValue(eventType, out delegateHanlder))
			{
				Action del = delegateHanlder as Action;
				if (del != null)
				{
					del();
				}
				else
				{
					throw SEMessengerInternal.CreateBroadcastSignatureException(eventType);
				}
			}

		}
		#endregion
    }
}
