/*
 * Keeps only the latest value per topic ID: inserting an existing ID overwrites it, and Clear
 * empties the pool.
 */
using System.Collections;

namespace XRemotingPlugIn2007.XTypes
{
	public class UpdatesPool
	{
		#region Membri
		public Hashtable AvailableUpdates = new Hashtable() ;
		#endregion

		public void Insert(int TopicID, object value)
		{
			if (AvailableUpdates.ContainsKey(TopicID))
			{
				AvailableUpdates[TopicID] = value;
			}
			else
				AvailableUpdates.Add(TopicID, value);
		}

		public void Clear()
		{
			AvailableUpdates.Clear();
		}
	}
}
