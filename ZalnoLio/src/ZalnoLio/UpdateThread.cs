/*
 * Bundles a thread with three dictionaries mapping nodes to tag lists.
 */
using System.Collections.Generic;
namespace ZalnoLio
{
	public class UpdateThread
	{
		public System.Threading.Thread thread;
		public Dictionary<Node, List<Tag>> subscribedTags, addTags, removeTags;
	}
}
