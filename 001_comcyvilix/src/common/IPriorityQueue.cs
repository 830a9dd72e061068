/*
 * Priority queue contract that also extends the non-generic list interfaces and cloning.
 */
using System;
using System.Collections;

namespace com.cyvilix.common
{
	public interface IPriorityQueue : ICollection, IEnumerable, IList, ICloneable
	{
		int Push(object O);
		object Pop();
		object Peek();
		void Update(int i);
	}
}
