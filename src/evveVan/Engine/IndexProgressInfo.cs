/*
 * Carries one indexing progress update: its indexing step, native message code and percent done,
 * each a plain field set and read without checks.
 */
namespace evveVan.Engine
{
	public class IndexProgressInfo
	{
		public IndexingStep Step
		{
			get
			{
				return m_step;
			}
			set
			{
				m_step = value;
			}
		}

		public MessageCode UpdateType
		{
			get
			{
				return m_updateType;
			}
			set
			{
				m_updateType = value;
			}
		}

		public int PercentDone
		{
			get
			{
				return m_percentDone;
			}
			set
			{
				m_percentDone = value;
			}
		}


		IndexingStep m_step;
		MessageCode m_updateType;
		int m_percentDone;
	}
}
