/*
 * Ins creates one T per closed generic type on first access, using double-checked locking. PeekIns
 * returns it without creating it, so it stays null until then.
 */
namespace VELNOTIX
{
    public abstract class SESingleton<T> where T : new() 
    {
		static T _instance;
		static object _lock = new object();

		public static T Ins
		{
			get
			{
				if (_instance == null)
				{
					lock (_lock)
					{
						if (_instance == null)
						{
							_instance = new T();
						}
					}
				}
				return _instance;
			}
		}

		public static T PeekIns
		{
			get
			{
				return _instance;
			}
		}
    }
}
