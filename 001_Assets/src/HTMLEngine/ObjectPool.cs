/*
 * A delegate type that takes one PoolableObject and returns nothing.
 */
using UnityEngine;

namespace HTMLEngine
{
	internal delegate void ObjectPoolHandler(PoolableObject obj);
}
