namespace NgConfig.gui.Code
{
    /// <summary>
    /// The tree a DoubleConfig belongs to, as the nodes see it: an edit asks it to refresh the pending-change list,
    /// and nodes added at the top level take the tree's loaded configuration. ConfigTree implements it.
    /// </summary>
    public interface IConfigTree
    {
        void UpdateCommitList();

        DoubleConfig DataSource { get; }
    }
}
