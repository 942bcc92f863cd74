namespace evveVan.Engine
{
	public static class ApiObjectCounter
	{
		public enum ApiObjectType
		{
			otServer,
			otCount
		}

		// records the release of one object of the given type
		public static void OnDelete( ApiObjectType type )
		{
			lock ( m_deleted )
			{
				m_deleted[(int)type]++;
			}
		}

		// how many objects of the given type have been released
		public static int GetDeleteCount( ApiObjectType type )
		{
			lock ( m_deleted )
			{
				return m_deleted[(int)type];
			}
		}


		static int[] m_deleted = new int[(int)ApiObjectType.otCount];
	}
}
