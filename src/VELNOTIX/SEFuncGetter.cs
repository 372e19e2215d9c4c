/*
 * A string-keyed registry of value-returning delegates, with one static dictionary in the base
 * class shared by every generic variant. AddGetter registers a Func under a key. Get later finds
 * it by key and casts it to the Func type matching its own argument list. A missing key, a
 * delegate of another signature, or a provider that throws all yield default(TResult); the
 * throwing case is logged first. Registering a key a second time with a different Func type makes
 * Delegate.Combine throw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace VELNOTIX
{
	public class SEFuncGetterBase
	{
		/// <summary>
		/// Each key holds at most one delegate, which may be multicast when several handlers were
		/// added.
		/// </summary>
		protected static Dictionary<string, Delegate> s_delegateMap = new Dictionary<string, Delegate>();

		protected static void AddDelegate(string key, Delegate handler)
		{
			Delegate del = null;
			if (!s_delegateMap.TryGetValue(key, out del))
			{
				s_delegateMap[key] = handler;
			}
			else
			{
				// Combining appends the handler. Invoking a multicast Func returns only the last
				// handler's result, so getters returning 1 and then 2 make Get return 2.
				s_delegateMap[key] = Delegate.Combine(del, handler);
			}
		}

		/// <summary>
		/// With a handler, only its last occurrence is taken out of the chain. Without one, the
		/// whole key is dropped.
		/// </summary>
		protected static void RemoveDelegate(string key, Delegate handler = null)
		{
			if (handler != null)
			{
				Delegate del = null;
				if (s_delegateMap.TryGetValue(key, out del))
				{
					del = Delegate.Remove(del, handler);
					// Delegate.Remove returns null once the chain is empty. Deleting the key then
					// keeps ContainsGetter from reporting a key with no handlers.
					if (del == null)
					{
						s_delegateMap.Remove(key);
					}
					else
					{
						s_delegateMap[key] = del;
					}
				}
			}
			else
			{
				s_delegateMap.Remove(key);
			}
		}

		protected static Delegate GetDelegate(string key)
		{
			Delegate del;
			s_delegateMap.TryGetValue(key, out del);
			return del;
		}

		public static bool ContainsGetter(string key)
		{
			return GetDelegate(key) != null;
		}
	}


	
	public class SEFuncGetter<TResult> : SEFuncGetterBase
	{
		public static void AddGetter(string key, Func<TResult> handler)
		{
			AddDelegate(key, handler);
		}

		public static void RemoveGetter(string key, Func<TResult> handler = null)
		{
			RemoveDelegate(key, handler);
		}

		public static TResult Get(string key)
		{
			// The as cast yields null when the key was registered with a different signature, so
			// Get returns the default value instead of throwing.
			var m = GetDelegate(key) as Func<TResult>;
			if (m != null)
			{
				try
				{
					return m();
				}
				catch (Exception e)
				{
					// The exception is logged and swallowed, so a caller cannot tell a failed
					// provider from one that really returned the default value.
					Debug.LogError(e);
				}
			}

			return default(TResult);
		}
    }


	public class SEFuncGetter<T, TResult> : SEFuncGetterBase
	{
		public static void AddGetter( string key, Func<T, TResult> handler )
		{
			AddDelegate( key, handler );
		}
		
		public static void RemoveGetter( string key, Func<T, TResult> handler = null)
		{
			RemoveDelegate( key, handler );
		}

		/// <summary>
		/// The Func type must match exactly: a Func&lt;int, string&gt; registered under a key is
		/// not found by SEFuncGetter&lt;long, string&gt;.Get.
		/// </summary>
		public static TResult Get (string key, T paramT ) 
		{
			var m = GetDelegate( key ) as Func<T, TResult>;
			if ( m != null )
			{
				try
				{
					return m(paramT);
				}
				catch ( Exception e )
				{
					Debug.LogError( e );
				}
			}
			
			return default(TResult);
		}
    }

	public class SEFuncGetter<T1, T2, TResult> : SEFuncGetterBase
	{
		public static void AddGetter( string key, Func<T1, T2, TResult> handler )
		{
			AddDelegate( key, handler );
		}
		
		public static void RemoveGetter( string key, Func<T1, T2, TResult> handler = null)
		{
			RemoveDelegate( key, handler );
		}

		public static TResult Get( string key, T1 param1, T2 param2 ) 
		{
			var m = GetDelegate( key ) as Func<T1, T2, TResult>;
			if ( m != null )
			{
				try
				{
					return m( param1,param2);
				}
				catch ( Exception e )
				{
					Debug.LogError( e );
				}
			}
			
			return default(TResult);
		}
    }

	public class SEFuncGetter<T1, T2, T3, TResult> : SEFuncGetterBase
	{
		public static void AddGetter( string key, Func<T1, T2, T3, TResult> handler )
		{
			AddDelegate( key, handler );
		}
		
		public static void RemoveGetter( string key, Func<T1, T2, T3, TResult> handler = null)
		{
			RemoveDelegate( key, handler );
		}

		public static TResult Get (string key, T1 param1, T2 param2, T3 param3 ) 
		{
			var m = GetDelegate( key ) as Func<T1, T2, T3, TResult>;
			if ( m != null )
			{
				try
				{
					return m( param1,param2,param3);
				}
				catch ( Exception e )
				{
					Debug.LogError( e );
				}
			}
			
			return default(TResult);
		}
    }

	public class SEFuncGetter<T1, T2, T3, T4, TResult> : SEFuncGetterBase
	{
		public static void AddGetter( string key, Func<T1, T2, T3, T4, TResult> handler )
		{
			AddDelegate( key, handler );
		}
		
		public static void RemoveGetter( string key, Func<T1, T2, T3, T4, TResult> handler = null)
		{
			RemoveDelegate( key, handler );
		}

		public static TResult Get (string key, T1 param1, T2 param2, T3 param3, T4 param4 ) 
		{
			var m = GetDelegate( key ) as Func<T1, T2, T3, T4, TResult>;
			if ( m != null )
			{
				try
				{
					return m( param1,param2,param3, param4);
				}
				catch ( Exception e )
				{
					Debug.LogError( e );
				}
			}
			
			return default(TResult);
		}
	}
}
