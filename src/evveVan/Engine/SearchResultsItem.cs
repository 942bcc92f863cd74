/*
 * Holds one search result as Converters.MakeResultsItem copies it from native memory; each
 * property only reads or writes its backing field, with no checks.
 */
namespace evveVan.Engine
{
	public class SearchResultsItem
	{
		public string FileName
		{
			get
			{
				return m_fileName;
			}
			set
			{
				m_fileName = value;
			}
		}

		public string Title
		{
			get
			{
				return m_title;
			}
			set
			{
				m_title = value;
			}
		}

		public TypeId TypeId
		{
			get
			{
				return m_typeId;
			}
			set
			{
				m_typeId = value;
			}
		}

		// set by a status handler to drop the item from the results
		public bool VetoThisItem
		{
			get
			{
				return m_vetoThisItem;
			}
			set
			{
				m_vetoThisItem = value;
			}
		}


		string m_fileName;
		string m_title;
		TypeId m_typeId;
		/// <summary>
		/// Starts false until a handler sets it.
		/// </summary>
		bool m_vetoThisItem;
	}
}
