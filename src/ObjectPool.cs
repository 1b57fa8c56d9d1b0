using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Inactive objects are kept as children of this transform, and any child counts as available.
    /// </summary>
    public class ObjectPool : MonoBehaviour
    {
        //array in case you want random units
        public GameObject[] prefabs;
        /// <summary>
        /// An empty pool instantiates 10 objects on the next Request.
        /// </summary>
        static int batchSize = 10;

        public GameObject Request(Transform parentTo)
        {
            return Request(parentTo, Vector3.zero);
        }

        /// <summary>
        /// Takes child 0. Each prefab needs an IPoolable component, because GetComponent's result
        /// is used without a check.
        /// </summary>
        public GameObject Request(Transform parentTo, Vector3 localPos)
        {
            //see if there is an inactive child
            if(transform.childCount == 0)
            {
                //add a batch of new ones
                AddBatch();
            }

            //take the first child
            GameObject requestedChild = transform.GetChild(0).gameObject;

            //parent it to the new transform
            requestedChild.transform.SetParent(parentTo);
            requestedChild.transform.localPosition = localPos;

            //activate it
            requestedChild.SetActive(true);

            //call it's request function
            requestedChild.GetComponent<IPoolable>().OnRequest();

            return requestedChild;
        }

        /// <summary>
        /// Does not check where the object came from. Returning it twice calls OnReturn twice.
        /// </summary>
        public void Return(GameObject returnedObject)
        {
            //deactivate
            returnedObject.GetComponent<IPoolable>().OnReturn();
            returnedObject.SetActive(false);

            //reparent it
            returnedObject.transform.SetParent(transform);
        }

        public void ReturnAll(Transform fromTransform)
        {
            // Walks backwards because Return reparents each child, which shrinks childCount.
            for(int i = fromTransform.childCount - 1; i >= 0; i--)
            {
                Return(fromTransform.GetChild(i).gameObject);
            }
        }

        void AddBatch()
        {
            for(int i = 0; i < batchSize; i++)
            {
                // The prefab is chosen per instance, so a pool with several prefabs hands out
                // mixed objects.
                GameObject newObject = Instantiate(prefabs[Random.Range(0,prefabs.Length)], transform);
                newObject.GetComponent<IPoolable>().objectPool = this;
                newObject.SetActive(false);
            }
        }
    }
}
