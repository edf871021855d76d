/*
 * Pairs one provider with the ids of objects it references, plus a Processed flag that the sort
 * sets once the provider has been emitted.
 */
using System.Collections.Generic;

namespace Devart.DbForge.DbObjectControllers
{
	public class DependencySortEntry
	{
		public DependencySortEntry(IDependencySortProvider sortableObject) {
			SortProvider = sortableObject;
			References = new List<ObjectId>();
		}

		public IDependencySortProvider SortProvider { get; private set; }
		public IList<ObjectId> References { get; private set; }

		public bool Processed { get; set; }
	}
}
