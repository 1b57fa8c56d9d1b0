/*
 * Builds a pool with one prefab that carries PoolableVariationObject, then checks that Request,
 * Return and ReturnAll move objects between the pool and a holder. Requested objects are activated
 * and reparented, and returned ones are deactivated. The pool's child count tracks how many
 * objects sit idle out of a batch of 10.
 */
using Brinetor;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ObjectPoolTests
    {
        static ObjectPool MakePool(out GameObject prefab)
        {
            prefab = new GameObject("prefab");
            prefab.AddComponent<PoolableVariationObject>();
            // The pool's own transform is the parent of every idle object, so its child count is
            // the number still available.
            ObjectPool pool = new GameObject("pool").AddComponent<ObjectPool>();
            pool.prefabs = new[] { prefab };
            return pool;
        }

        [Fact]
        public void RequestHandsOutAPooledChildAndReturnTakesItBack()
        {
            ObjectPool pool = MakePool(out GameObject prefab);
            Transform holder = new GameObject("holder").transform;

            // The first request fills an empty pool with a batch of 10 and hands out one copy,
            // leaving 9 idle.
            GameObject first = pool.Request(holder, new Vector3(1, 2, 3));

            // An empty pool made a batch of 10 and handed out one of them.
            Assert.Equal(9, pool.transform.childCount);
            Assert.NotSame(prefab, first);
            Assert.Same(pool, first.GetComponent<IPoolable>().objectPool);
            Assert.Same(holder, first.transform.parent);
            Assert.Equal(new Vector3(1, 2, 3), first.transform.localPosition);
            Assert.True(first.activeSelf);
            // OnRequest ran: the variation object tilts itself by -90 on x.
            Assert.Equal(1f, (first.transform.localRotation * Vector3.forward).y, 2);

            GameObject second = pool.Request(holder);
            // The second request takes from the existing batch without making another, so 9 idle
            // becomes 8.
            Assert.Equal(8, pool.transform.childCount);
            Assert.Equal(2, holder.childCount);

            pool.Return(first);
            Assert.False(first.activeSelf);
            Assert.Same(pool.transform, first.transform.parent);
            // OnReturn ran: the variation object's transform is reset.
            Assert.Equal(Quaternion.identity, first.transform.localRotation);

            pool.ReturnAll(holder);
            Assert.Equal(0, holder.childCount);
            Assert.False(second.activeSelf);
            // ReturnAll brings both handed-out objects back: 8 idle plus 2 returned gives 10.
            Assert.Equal(10, pool.transform.childCount);
        }
    }
}
