namespace Brinetor
{
    /// <summary>
    /// Sim data that turns its references into IDs before a save and rebuilds them after a load.
    /// </summary>
    public interface ISavable
    {
        void BeforeSave();

        void AfterLoad();
    }
}
