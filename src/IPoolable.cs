namespace Brinetor
{
    /// <summary>
    /// A component on every pooled prefab: the pool sets objectPool when it makes the object, and calls
    /// OnRequest when it hands it out and OnReturn when it takes it back.
    /// </summary>
    public interface IPoolable
    {
        ObjectPool objectPool { get; set; }

        void OnRequest();

        void OnReturn();
    }
}
